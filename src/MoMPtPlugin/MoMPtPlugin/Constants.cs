namespace Mompt
{
    public struct mompt
    {
        public const string element = "mompt";
        public const string section = "vlc";
        public const string entryEncapsulation = "encapsulation";
        public const string entryURI = "uri";
    }
}

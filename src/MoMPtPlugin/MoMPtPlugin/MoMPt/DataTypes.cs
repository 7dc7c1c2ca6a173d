namespace Mompt
{
    public struct CapturingResult
    {
        public int result;
        public string rtsp_url;
    }

    public struct ChannelInfo
    {
        public int channel_ID;
        public string channel_num;
        public string channel_name;
        public string channel_icon;
    }

    public struct ProgramInfo
    {
        public string title;
        public string start_time;
        public string end_time;
        public string genre;
        public string description;
        public int id_channel;
        public int id_program;
    }

    public struct RecordingInfo
    {
        public int idRecording;
        public int idChannel;
        public string startTime;
        public string endTime;
        public string fileName;
        public string title;
        public string description;
        public int idServer;
        public string datekeep;
        public int keep;
    }

    public struct ScheduleInfo
    {
        public int idSchedule;
        public int idChannel;
        public int scheduleType;
        public string programName;
        public string startTime;
        public string endTime;
        public string directory;
    }
}

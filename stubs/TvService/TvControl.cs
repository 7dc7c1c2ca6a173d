// Stand-in for MediaPortal TV Server's control API (TvControl, TvEngine): only the members that MoMPt
// and the host's part call. No device: timeshifting and recording are plain bookkeeping and files.
using System;

namespace TvEngine
{
    public interface ITvServerPlugin
    {
        string Name { get; }
        void Start(TvControl.IController controller);
        void Stop();
    }
}

namespace TvControl
{
    public enum TvResult
    {
        Succeeded,
        UnknownChannel
    }

    public interface IController
    {
        int IdServer { get; }
        TvResult StartTimeShifting(ref User user, int idChannel, out VirtualCard card);
        bool IsTimeShifting(ref User user);
        bool StopTimeShifting(ref User user);
        bool StartRecording(ref User user, ref string fileName, bool contentRecording, int startTime);
        bool StopRecording(ref User user);
        string GetRecordingUrl(int idRecording);
        bool DeleteRecording(int idRecording);
        void OnNewSchedule();
    }

    public class User
    {
        public int IdChannel { get; set; }
    }

    public class VirtualCard
    {
        public VirtualCard(string rtspUrl)
        {
            RTSPUrl = rtspUrl;
        }

        public string RTSPUrl { get; private set; }
    }

    public static class RemoteControl
    {
        /// <summary>
        /// Here the controller lives in-process; the real RemoteControl reaches the TV server over
        /// .NET Remoting.
        /// </summary>
        private static readonly IController instance = new TvService.TVController();

        public static IController Instance
        {
            get { return instance; }
        }
    }
}

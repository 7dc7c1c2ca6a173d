using CookComputing.XmlRpc;

namespace Mompt
{
    public interface IServer
    {
        [XmlRpcMethod("ping")]
        bool Ping();

        [XmlRpcMethod("livetv.start_capture")]
        CapturingResult StartTimeshift(int channel_id);

        [XmlRpcMethod("livetv.stop_capture")]
        void StopTimeshift();

        [XmlRpcMethod("epg.channel_list")]
        ChannelInfo[] ChannelList();

        [XmlRpcMethod("epg.program_list")]
        ProgramInfo[] ProgramList(string channel_name, string start_time, string end_time);

        [XmlRpcMethod("tvserver.name")]
        string TvServerName();

        [XmlRpcMethod("scheduler.schedule_list")]
        ScheduleInfo[] ScheduleList();

        [XmlRpcMethod("scheduler.start")]
        void SchedulerStart();

        [XmlRpcMethod("scheduler.stop")]
        void SchedulerStop();

        [XmlRpcMethod("scheduler.schedule_add")]
        void SchedulerAdd(int idChannel, string programName, string startTime, string endTime);

        [XmlRpcMethod("scheduler.schedule_cancel")]
        void SchedulerCancel(int idSchedule);

        [XmlRpcMethod("recorder.start")]
        bool RecorderStart();

        [XmlRpcMethod("recorder.recording_list")]
        RecordingInfo[] RecordingList();

        [XmlRpcMethod("recorder.stop")]
        string RecordingStop();

        [XmlRpcMethod("recorder.recording_url")]
        string GetRecordingUrl(int idRecording);

        [XmlRpcMethod("recorder.recording_delete")]
        void DeleteRecording(int idRecording);

        [XmlRpcMethod("recorder.transcode_all")]
        void TranscodeAllRecordings();

        [XmlRpcMethod("recorder.recording_transcodeAndStream")]
        string TranscodeAndStreamRecording(int idRecording);

        [XmlRpcMethod("transcoder.transcodeAndStream")]
        string TranscodeAndStream(string streamUrl, int resolution, int kbVideo, int kbAudio, bool transcodeVideo, bool transcodeAudio);

        [XmlRpcMethod("transcoder.encapsulation_set")]
        void SetEncapsulation(string encapsulation);

        [XmlRpcMethod("transcoder.stop")]
        void StopVLC();
    }
}

using System;
using CookComputing.XmlRpc;
using TvControl;
using TvEngine;



namespace Mompt
{
    
    public class XML_RPCServer : MarshalByRefObject ,IServer
    {

        private TvEngine.ITvServerPlugin tvServer;
        private User user;

        private MoMPtRecorder recorder;
        private MoMPtEPG epg;
        private MoMPtScheduler scheduler;
        private LiveTV liveTv;
        private TranscodeEngine vlc;

        public ITvServerPlugin TvServer
        {
            set
            {
                this.tvServer = value;
            }
        }
        public XML_RPCServer()
        {
           

            try
            {
                user = new User();
                

                Log.Print("XML-RPC server Created");
                recorder = new MoMPtRecorder();
                scheduler = new MoMPtScheduler();
                epg = new MoMPtEPG();
                
               liveTv = new LiveTV();
                vlc = new TranscodeEngine();

                new RecordingsServer();
                createAllvideoCenterFiles();
            }
            catch (Exception ex)
            {
                Log.Print(ex.StackTrace);
            }
        }

        void createAllvideoCenterFiles()
        {
            Config config = Config.GetInstance();
            VideoCenterFilesProvider vcfp = new VideoCenterFilesProvider();
            
            vcfp.generateSPF(config.ServiceFileVCPath);
            vcfp.generateRSSDl(config.RSSDownloadingVCPath);
            vcfp.generateXmlTv(config.XmlTVPath);
            vcfp.generateRSSSt(config.RSSStreamingVCPath);
            
             

        }

        public void Stop()
        {
        }

        // published for the plugin's life, not for the default lease of five idle minutes
        public override object InitializeLifetimeService()
        {
            return null;
        }


        #region Live Tv methods

        public bool Ping()
        {
            return true;
        }

        public CapturingResult StartTimeshift(int channel_id)
        {
            return liveTv.StartTimeshift(ref user, channel_id);
        }

        public void StopTimeshift()
        {
            liveTv.StopTimeshift(ref user);
        }
        #endregion
        #region EPG methods

        public ChannelInfo[] ChannelList()
        {
            return epg.GetChannelList();
        }

        public ProgramInfo[] ProgramList(string channel_name, string start_time, string end_time)
        {
            DateTime st = DateTime.Parse(start_time);
            DateTime et = DateTime.Parse(end_time);
            return epg.GetProgramList(channel_name, st, et);
        }

        public string TvServerName()
        {
            try
            {
                Log.Print(tvServer.Name);
                return tvServer.Name;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return "";
            }

        }
        #endregion
        #region Scheduler methods

        public ScheduleInfo[] ScheduleList()
        {
            return scheduler.GetScheduleList();
        }

        public void SchedulerStart()
        {
            scheduler.Start();
        }

        public void SchedulerStop()
        {
            scheduler.Stop();
        }

        public void SchedulerAdd(int idChannel, string programName, string startTime, string endTime)
        {
            DateTime st = DateTime.Parse(startTime);
            DateTime et = DateTime.Parse(endTime);
            scheduler.AddSchedule(idChannel, programName, st, et);
        }

        public void SchedulerCancel(int idSchedule)
        {
            scheduler.CancelSchedule(idSchedule);
        }
        #endregion

        #region Recorder methods

        public bool RecorderStart()
        {
            return recorder.StartRecording(ref user);
        }

        public RecordingInfo[] RecordingList()
        {
            return recorder.GetRecordingList();
        }

        public string RecordingStop()
        {
            recorder.StopRecording();
            return recorder.TranscodeRecording();
        }

        public string GetRecordingUrl(int idRecording)
        {
            return recorder.GetRecordingUrl(idRecording);
        }
        public void DeleteRecording(int idRecording)
        {
            recorder.DeleteRecording(idRecording);
        }

        public void TranscodeAllRecordings()
        {
            recorder.TranscodeAllRecordings();
        }

        public String TranscodeAndStreamRecording(int idRecording)
        {
            return recorder.TranscodeOnDemand(idRecording);
        }
        #endregion
        #region Transcode Engine methods


        public String TranscodeAndStream(String streamUrl, int resolution, int kbVideo, int kbAudio,
                    bool transcodeVideo, bool transcodeAudio)
        {
            //Transcodifica el stream cuya ip venga en streamUrl, de acuerdo con los parametros desados
            //por el usuario y lo envia a los clientes.

            try
            {
                vlc.StreamURL = streamUrl;
                String url = vlc.TranscodingAndStream(resolution / 100.0, kbVideo, kbAudio,
                        transcodeVideo, transcodeAudio);
                Log.Print("init:   " + vlc.Proc.Id);

                return url;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return "";


        }//TranscodeAndStream

        public void SetEncapsulation(String encapsulation)
        {
            vlc.Encapsulation = encapsulation;
        }

        public void StopVLC()
        {

            vlc.KillProcess();
            Log.Print("kill:   " + vlc.Proc.Id);
        }

        #endregion

    }

}

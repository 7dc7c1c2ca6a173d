using System;
using System.IO;
using System.Collections;
using TvControl;
using TvDatabase;
using Gentle.Framework;

namespace Mompt
{
    public class MoMPtRecorder
    {
        private IController controller;
        private TvControl.User user;
        DateTime endTime;
        DateTime startTime;
        String fileName;
        int port;
        String encapsulation;
        String title = "mompt";
        Config config = Config.GetInstance();

       
        

        public MoMPtRecorder()
        {
            controller = TvControl.RemoteControl.Instance;
            port = RecordingsServer.ServerPort();
            encapsulation = config.Encapsulation;
        }// ()

        public string FileName {
            set
            {
                fileName = value;
            }
        }

        public bool StartRecording(ref TvControl.User user)
        {
            fileName = MakeFileName();
            this.user = user;

            bool result = controller.StartRecording(ref user, ref fileName, true, 0);
            startTime = DateTime.Now;
            return result;
        }


        public bool StopRecording()
        {
            bool result = controller.StopRecording(ref user);
            endTime = DateTime.Now;
            SavingRecording();
            return result;
        }//StopRecording


        public string TranscodeRecording()
        {
            TranscodeEngine transE = new TranscodeEngine();
            transE.StreamURL = fileName;
                  
            String name = nameWithoutSpaces( Path.GetFileNameWithoutExtension(fileName));
            return transE.TranscodingAndSaving(0.5, 1024, 192, true, true, name);
        }// TranscodeRecording();


        private String nameWithoutSpaces(String name ) {
            if (name.Contains(" "))
            {
                name = name.Replace(" ", string.Empty);
            }//
            return name;
        }

        public string GetRecordingUrl(int idRecording)
        {
            return controller.GetRecordingUrl(idRecording);
        }//GetRecordingUrl()

        public RecordingInfo[] GetRecordingList()
        {
           
            IList  recordings =  Recording.ListAll();
                
             RecordingInfo recording;
             ArrayList recordingList = new ArrayList();

            foreach (Recording rec in recordings) {
              
                if (File.Exists(rec.FileName)){
             
                
                    recording.idRecording = rec.IdRecording;
                    recording.idChannel = rec.IdChannel;
                    recording.idServer = rec.IdServer;                    
                    recording.fileName = Path.GetFileNameWithoutExtension (rec.FileName);
                    recording.startTime = rec.StartTime.ToString();
                    recording.endTime = rec.EndTime.ToString();
                    recording.title = rec.Title;
                    recording.description = rec.Description;
                    recording.datekeep = rec.KeepUntilDate.ToString();
                    recording.keep = rec.KeepUntil;
                    recordingList.Add(recording);
                }
                else {
                    DeleteRecording(rec.IdRecording);
                }
                   
                    
               
            }//foreach(Recording rec in recordings)
            return (RecordingInfo[])recordingList.ToArray(typeof(RecordingInfo));
        }//GetRecordingList

        public void DeleteRecording(int idRecording)
        {
          controller.DeleteRecording(idRecording);
        }//DeleteRecording

        public void TranscodeAllRecordings()
        {


            IList recordings = Recording.ListAll();

            foreach (Recording rec in recordings)
            {

                String name = Path.GetFileNameWithoutExtension(rec.FileName);
              
                if (!Util.ExistsFile(config.ServerRecordings, name))
                {
                    TranscodeEngine transE = new TranscodeEngine();
                    transE.StreamURL = rec.FileName;
                    transE.TranscodingAndSaving(0.5, 1024, 128, true, true, name);
                }

            }
        }//TranscodeAllRecordings

        public String TranscodeOnDemand(int idRecording)
        {
            Recording rec = Recording.Retrieve(idRecording);
          
            String name = nameWithoutSpaces(Path.GetFileNameWithoutExtension(rec.FileName));
            String url = "";
           if (! File.Exists(rec.FileName))
                    return url;
            
            TranscodeEngine transE = new TranscodeEngine();
           

            if (!Util.ExistsFile(config.ServerRecordings, name))
            {
                transE.StreamURL = rec.FileName;
                url = transE.TranscodeSaveAndStream(0.5, 1024,128,true,true, name);
            }
            else {
                String ip = Util.LocalIP().ToString();
                url = "http://" + ip + ":" + port + "/" + name + "." + encapsulation;
            }
          
               
            

            return url;
          
           
        }//TranscodeRecordingOnDemand

        void SavingRecording()
        {
            DateTime dt = DateTime.FromOADate(36526);
            Recording rec = new Recording(user.IdChannel, startTime, endTime, title, "", "", fileName, 0, dt, 0, controller.IdServer);
            rec.Persist();

        }// savingRecording



        String MakeFileName()
        {
            Util.CreateDirectory(config.RecordingsFolder);
            DateTime dt = DateTime.Today;
            String name = title + "-" + dt.Year + "-" + dt.Month + "-" + dt.Day;
            Log.Print(name);
            bool exist = Util.ExistsFile(config.RecordingsFolder, name);
            Log.Print(name + exist);
            if (exist)
            {
                int i = 0;
                while (exist)
                {
                    i++;
                    exist = Util.ExistsFile(config.RecordingsFolder, name + "_" + i);
                }

                name = name + "_" + i;
            }

            name = (config.RecordingsFolder + name);
            return name;
        }

    }//Capture
}//namespace

/*
 * Records through the TV server controller and transcodes recordings with VLC. StartRecording
 * builds a dated, unique file path and stores the user, path and start time; StopRecording then
 * ends the recording and persists a Recording row from those stored values, so the two must be
 * called in that order on the same instance. Listing recordings also removes database entries
 * whose files are gone, and the transcode methods hand a recording's path to a new VLC instance,
 * which writes its output under the server recordings folder.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using TvControl;
using TvEngine.Events;
using TvDatabase;
using TvLibrary.Implementations;
using TvEngine;
using System.IO;


namespace Mompt
{
    public struct TimeshiftResult
    {
        public int result;
        public string rtsp_url;
    }

    public class OurRecorder
    {
        IController controller;
        User user;
        DateTime endTime;
        DateTime startTime;
        string fileName;
        string title;
  
        public OurRecorder()
        {
            controller = RemoteControl.Instance;
            title = "mompt";
        }

        /// <summary>
        /// Overrides the path used by TranscodeRecording and a later SavingRecording;
        /// StartRecording replaces it with a fresh name.
        /// </summary>
        public string FileName
        {
            set { this.fileName = value; }

        }

        public bool StartRecording(ref User user)
        {
            fileName = MakeFileName();
            this.user = user;
            bool result = controller.StartRecording(ref user, ref fileName, true, 0);
            // The start time is taken after the controller call returns and, with the end time set
            // in StopRecording, becomes the span saved in the database.
            this.startTime = DateTime.Now;
            return result;
        }
        public bool StopRecording()
        {
            bool result = controller.StopRecording(ref user);
            endTime = System.DateTime.Now;
            // SavingRecording reads endTime, so it has to run after endTime is set.
            SavingRecording(); 
            return result;
        }

        public String TranscodeRecording()
        {
            VLC transcode = new VLC();
            transcode.StreamURL = fileName;
            string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Scale 0.5, 1024 kb/s video, 192 kb/s audio, both streams transcoded; the returned
            // URL uses port 5680 and the base name plus the configured encapsulation extension.
            return transcode.TranscodingAndSaving(0.5, 1024, 192, true, true, name);
        }

        public String GetRecordingUrl(int idRecording)
        {
            return controller.GetRecordingUrl(idRecording);
        }

        public RecordingInfo[] GetRecordingList()
        {
            IList recordings = Recording.ListAll();
            RecordingInfo recording;
            ArrayList list = new ArrayList();

            foreach (Recording entry in recordings)
            {
                // Listing has a side effect: an entry whose file is missing on disk is deleted
                // through the controller instead of being returned.
                if ((File.Exists(entry.FileName)))
                {
                    recording.idRecording = entry.IdRecording;
                    recording.idChannel = entry.IdChannel;
                    recording.idServer = entry.IdServer;
                    recording.fileName = Path.GetFileNameWithoutExtension(entry.FileName);
                    recording.startTime = entry.StartTime.ToString();
                    recording.endTime = entry.EndTime.ToString();
                    recording.title = entry.Title;
                    recording.description = entry.Description;
                    recording.datekeep = entry.KeepUntilDate.ToString();
                    recording.keep = entry.KeepUntil;
                    list.Add(recording);
                }
                else
                {
                    DeleteRecording(entry.IdRecording);
                }
            }
            RecordingInfo[] info = (RecordingInfo[])list.ToArray(typeof(RecordingInfo));
            return info;
        }

        public void DeleteRecording(int idRecording)
        {
            controller.DeleteRecording(idRecording);              
        } 
       

        public void TranscodeAllRecordings()
        {
            IList recordings = Recording.ListAll();
            // Each recording without a transcoded copy gets its own VLC process; Process.Start
            // returns without waiting, so several transcodes can run at once.
            foreach (Recording entry in recordings)
            {
                String fileName = Path.GetFileNameWithoutExtension(entry.FileName);
                // The check compares the name without extension against the server recordings
                // folder, where VLC writes file output.
                if (!Util.ExistsFile(Util.ServerRecordings, fileName))
                {
                   VLC transcode = new VLC();
                   transcode.StreamURL = entry.FileName;
                   transcode.TranscodingAndSaving(0.5, 1024, 128, true, true, fileName);                
                }              
            }   
        }

        public String TranscodeOnDemand(int idRecording)
        {
            Recording recording = Recording.Retrieve(idRecording);
            String fileName = Path.GetFileNameWithoutExtension(recording.FileName);

            String result = "";
            
            // When the source file is missing, the result stays an empty string.
            if (System.IO.File.Exists(recording.FileName))
            {
                VLC transcode = new VLC();
                if (!Util.ExistsFile(Util.ServerRecordings, fileName))                 
                {
                    transcode.StreamURL = recording.FileName;
                    // With no transcoded copy yet, VLC writes the file and streams it live at
                    // once, and the URL returned is the live stream on port 5679.
                    result = transcode.TranscodeSaveAndStream(0.5, 1024, 128, true, true, fileName);
                }
                else
                {
                    String ip = Util.LocalIP().ToString();
                    // An existing copy is addressed on port 5680, one above the VLC live port,
                    // with a fixed .asf extension.
                    result = "http://" + ip + ":" + 5680 + "/" + fileName + ".asf";
                }
            }
            return result;
        }
        
        private void SavingRecording()
        {           
            DateTime date_keep = DateTime.FromOADate(36526);
            Recording recording = new Recording(user.IdChannel, startTime, endTime, title, "",
              "", fileName, 0, date_keep, 0, controller.IdServer);                        
            recording.Persist();
        }

        private string MakeFileName()
        {
            Util.CreateDirectory(Util.RecordingsFolder);
            DateTime date = DateTime.Today;
            // Month and day are not zero-padded, so month 3 appends "-3" rather than "-03".
            string name = title + "-" + date.Year + "-" + date.Month + "-" + date.Day;
            Log.Print(name);
            bool fileAlreadyExists = Util.ExistsFile(Util.RecordingsFolder, name);
            Log.Print(name + fileAlreadyExists.ToString());
            if (fileAlreadyExists)
            {
                // Tries suffixes _1, _2 and so on until Util.ExistsFile reports the name free; if
                // the base name and _1 both exist, the name ends in _2.
                int index = 0;
                while (fileAlreadyExists == true)
                {
                    index++;
                    fileAlreadyExists = Util.ExistsFile(Util.RecordingsFolder, name + "_" + index);
                }
                name = name + "_" + index;
            }
            // Folder and name are joined directly, so RecordingsFolder must end with a path
            // separator; no extension is added here.
            return Util.RecordingsFolder + name;
        }
    }

}

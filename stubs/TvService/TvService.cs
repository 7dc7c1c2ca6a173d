// Stand-in for MediaPortal TV Server (TvService.exe): its controller, its scheduler, and a Main that does
// the server's part for a plugin: load the database, start each ITvServerPlugin, stop them on Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using TvControl;
using TvDatabase;
using TvEngine;

namespace TvService
{
    public class TVController : IController
    {
        private readonly List<User> timeshifting = new List<User>();
        private readonly List<User> recording = new List<User>();

        public int IdServer
        {
            get { return 1; }
        }

        public TvResult StartTimeShifting(ref User user, int idChannel, out VirtualCard card)
        {
            card = null;
            if (Gentle.Framework.Persistent.Row(typeof(Channel), idChannel) == null)
            {
                return TvResult.UnknownChannel;
            }
            user.IdChannel = idChannel;
            lock (timeshifting)
            {
                timeshifting.Add(user);
            }
            card = new VirtualCard(RtspUrl("channel" + idChannel));
            return TvResult.Succeeded;
        }

        public bool IsTimeShifting(ref User user)
        {
            lock (timeshifting)
            {
                return timeshifting.Contains(user);
            }
        }

        public bool StopTimeShifting(ref User user)
        {
            lock (timeshifting)
            {
                return timeshifting.Remove(user);
            }
        }

        public bool StartRecording(ref User user, ref string fileName, bool contentRecording, int startTime)
        {
            if (!IsTimeShifting(ref user))
            {
                return false;
            }
            fileName += ".ts";
            File.WriteAllText(fileName, "Recording of channel " + user.IdChannel + Environment.NewLine);
            lock (recording)
            {
                recording.Add(user);
            }
            return true;
        }

        public bool StopRecording(ref User user)
        {
            lock (recording)
            {
                return recording.Remove(user);
            }
        }

        public string GetRecordingUrl(int idRecording)
        {
            return RtspUrl(Path.GetFileName(Recording.Retrieve(idRecording).FileName));
        }

        public bool DeleteRecording(int idRecording)
        {
            Recording rec = Recording.Retrieve(idRecording);
            File.Delete(rec.FileName);
            rec.Delete();
            return true;
        }

        public void OnNewSchedule()
        {
            Console.WriteLine("TV server: new schedule");
        }

        private static string RtspUrl(string stream)
        {
            return "rtsp://" + Dns.GetHostName() + "/" + stream;
        }
    }

    public class Scheduler
    {
        public Scheduler(TVController controller)
        {
        }

        /// <summary>
        /// Only prints. The real scheduler starts and stops recordings from the schedules, while
        /// this one does nothing with them or with the controller.
        /// </summary>
        public void Start()
        {
            Console.WriteLine("TV server: scheduler started");
        }

        public void Stop()
        {
            Console.WriteLine("TV server: scheduler stopped");
        }
    }

    public static class Host
    {
        // TvService.exe <plugin dll> [<data file>]
        public static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                LoadData(args[1]);
            }
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                   "Team MediaPortal", "MediaPortal TV Server", "log"));
            List<ITvServerPlugin> plugins = new List<ITvServerPlugin>();
            foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
            {
                if (typeof(ITvServerPlugin).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    ITvServerPlugin plugin = (ITvServerPlugin)Activator.CreateInstance(type);
                    plugin.Start(RemoteControl.Instance);
                    plugins.Add(plugin);
                    Console.WriteLine("TV server: started plugin " + plugin.Name);
                }
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            foreach (ITvServerPlugin plugin in plugins)
            {
                plugin.Stop();
            }
            Console.WriteLine("TV server: stopped");
            Environment.Exit(0);
        }

        // Lines "channel;<name>" and "program;<channel name>;<title>;<start>;<end>;<genre>;<description>".
        private static void LoadData(string path)
        {
            TvBusinessLayer layer = new TvBusinessLayer();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(';');
                if (fields[0] == "channel")
                {
                    new Channel(fields[1]).Persist();
                }
                else if (fields[0] == "program")
                {
                    new Program(layer.GetChannelByName(fields[1]).IdChannel,
                                DateTime.Parse(fields[3], CultureInfo.InvariantCulture),
                                DateTime.Parse(fields[4], CultureInfo.InvariantCulture),
                                fields[2], fields[6], fields[5]).Persist();
                }
            }
        }
    }
}

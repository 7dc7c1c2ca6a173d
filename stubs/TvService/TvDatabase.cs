// Stand-in for MediaPortal TV Server's database (TvDatabase, on Gentle.Framework): rows live in
// memory for the life of the process, with only the members that MoMPt calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gentle.Framework;

namespace Gentle.Framework
{
    public abstract class Persistent
    {
        private static readonly Dictionary<Type, List<Persistent>> tables = new Dictionary<Type, List<Persistent>>();
        private static int lastId;
        private int id;

        protected int Id
        {
            get { return id; }
        }

        /// <summary>
        /// A row that already has an id is not stored again; Gentle's Persist would update it.
        /// Changed properties still show, because the list holds the object itself.
        /// </summary>
        public void Persist()
        {
            lock (tables)
            {
                if (id == 0)
                {
                    // One counter serves every type, so ids run across all tables: a Channel may
                    // get 1 and the next Program 2. A database numbers each table on its own.
                    id = ++lastId;
                    Table(GetType()).Add(this);
                }
            }
        }

        public void Delete()
        {
            lock (tables)
            {
                Table(GetType()).Remove(this);
            }
        }

        internal static IList Rows(Type type)
        {
            lock (tables)
            {
                return new ArrayList(Table(type));
            }
        }

        internal static Persistent Row(Type type, int id)
        {
            lock (tables)
            {
                return Table(type).Find(row => row.id == id);
            }
        }

        private static List<Persistent> Table(Type type)
        {
            if (!tables.ContainsKey(type))
            {
                tables[type] = new List<Persistent>();
            }
            return tables[type];
        }
    }
}

namespace TvDatabase
{
    public class TvBusinessLayer
    {
        public IList Channels
        {
            get { return Persistent.Rows(typeof(Channel)); }
        }

        public Channel GetChannelByName(string name)
        {
            return Persistent.Rows(typeof(Channel)).Cast<Channel>().FirstOrDefault(channel => channel.Name == name);
        }

        public IList GetPrograms(Channel channel, DateTime startTime, DateTime endTime)
        {
            return Persistent.Rows(typeof(Program)).Cast<Program>()
                .Where(program => program.IdChannel == channel.IdChannel && program.StartTime < endTime && program.EndTime > startTime)
                .ToList();
        }
    }

    public class Channel : Persistent
    {
        public Channel(string name)
        {
            Name = name;
        }

        public int IdChannel
        {
            get { return Id; }
        }

        public string Name { get; private set; }
    }

    public class Program : Persistent
    {
        public Program(int idChannel, DateTime startTime, DateTime endTime, string title, string description, string genre)
        {
            IdChannel = idChannel;
            StartTime = startTime;
            EndTime = endTime;
            Title = title;
            Description = description;
            Genre = genre;
        }

        public int IdProgram
        {
            get { return Id; }
        }

        public int IdChannel { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Genre { get; private set; }
    }

    public class Recording : Persistent
    {
        /// <summary>
        /// This constructor ignores genre and timesWatched and has no properties for them, unlike
        /// MediaPortal's Recording.
        /// </summary>
        public Recording(int idChannel, DateTime startTime, DateTime endTime, string title, string description, string genre,
                         string fileName, int keepUntil, DateTime keepUntilDate, int timesWatched, int idServer)
        {
            IdChannel = idChannel;
            StartTime = startTime;
            EndTime = endTime;
            Title = title;
            Description = description;
            FileName = fileName;
            KeepUntil = keepUntil;
            KeepUntilDate = keepUntilDate;
            IdServer = idServer;
        }

        public int IdRecording
        {
            get { return Id; }
        }

        public int IdChannel { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string FileName { get; private set; }
        public int KeepUntil { get; private set; }
        public DateTime KeepUntilDate { get; private set; }
        public int IdServer { get; private set; }

        public static IList ListAll()
        {
            return Rows(typeof(Recording));
        }

        public static Recording Retrieve(int id)
        {
            return (Recording)Row(typeof(Recording), id);
        }
    }

    public class Schedule : Persistent
    {
        public Schedule(int idChannel, string programName, DateTime startTime, DateTime endTime)
        {
            IdChannel = idChannel;
            ProgramName = programName;
            StartTime = startTime;
            EndTime = endTime;
            Directory = "";
        }

        public int IdSchedule
        {
            get { return Id; }
        }

        public int IdChannel { get; private set; }
        public string ProgramName { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public int ScheduleType { get; private set; }
        public string Directory { get; private set; }
        public DateTime Canceled { get; set; }

        public static IList ListAll()
        {
            return Rows(typeof(Schedule));
        }

        public static Schedule Retrieve(int id)
        {
            return (Schedule)Row(typeof(Schedule), id);
        }
    }
}

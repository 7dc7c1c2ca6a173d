/*
 * Wraps the TV server's scheduler and schedule table: a TvService.Scheduler is built on the shared
 * controller, Start and Stop pass through to it, and schedules are listed, added or cancelled
 * through the Schedule database class.
 */
using System;
using System.Collections;
using TvControl;
using TvDatabase;
using TvEngine;
using System.IO;


namespace Mompt
{
    class OurScheduler
    {
        IController controller;
        TvService.Scheduler scheduler;

        public OurScheduler()
        {
            controller = RemoteControl.Instance;
            // The cast throws InvalidCastException unless RemoteControl.Instance is a
            // TvService.TVController, so construction fails for any other controller type.
            scheduler = new TvService.Scheduler((TvService.TVController) controller);
        }

        public ScheduleInfo[] GetScheduleList()
        {

            IList schedules = Schedule.ListAll();
            ScheduleInfo schedule;
            ArrayList list = new ArrayList();

            foreach (Schedule entry in schedules)
            {
                schedule.idSchedule = entry.IdSchedule;
                schedule.directory = entry.Directory;
                schedule.idChannel = entry.IdChannel;
                schedule.programName = entry.ProgramName;
                schedule.scheduleType = entry.ScheduleType;
                // Times are converted with DateTime.ToString(), so the text follows the current
                // culture.
                schedule.startTime = entry.StartTime.ToString();
                schedule.endTime = entry.EndTime.ToString();
                list.Add(schedule);
            }
            ScheduleInfo[] info = (ScheduleInfo[])list.ToArray(typeof(ScheduleInfo));
            return info;
        }

        public void Start()
        {
            scheduler.Start();
        }

        public void Stop()
        {
            scheduler.Stop();
        }
        
        public void AddSchedule(int idChannel, string programName, DateTime startTime, DateTime endTime)
        {
               Schedule schedule = new Schedule(idChannel, programName, startTime, endTime);
               schedule.Persist();
               // The schedule is stored before OnNewSchedule runs, so the controller is told only
               // after the row exists.
               controller.OnNewSchedule();
        }

        public void CancelSchedule(int idSchedule)
        {
               Schedule schedule = Schedule.Retrieve(idSchedule);
               schedule.Canceled = System.DateTime.Now;
               schedule.Delete();
         }

    }
}

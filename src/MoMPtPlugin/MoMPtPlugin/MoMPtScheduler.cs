using System;
using System.Collections.Generic;
using System.Collections;
using TvControl;
using TvService;
using TvDatabase;

namespace Mompt
{
    class MoMPtScheduler
    {
        private IController controller;
        private TvService.Scheduler scheduler;


        public MoMPtScheduler()
        {
            controller = RemoteControl.Instance;

            scheduler = new Scheduler((TVController)controller);

        }
       


        public ScheduleInfo[] GetScheduleList() {


            IList  schedules = Schedule.ListAll();

            ScheduleInfo schedule;
            ArrayList  scheduleList = new ArrayList();

            foreach (Schedule sch in schedules) {
              
                
             schedule.idSchedule = sch.IdSchedule;
             schedule.directory = sch.Directory;
             schedule.idChannel = sch.IdChannel;
             schedule.programName = sch.ProgramName;
             schedule.scheduleType = sch.ScheduleType;
             schedule.startTime = sch.StartTime.ToString();
             schedule.endTime = sch.EndTime.ToString();
             scheduleList.Add(schedule);
            }
            return (ScheduleInfo[]) scheduleList.ToArray(typeof(ScheduleInfo));


            

        }//GetScheduleList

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
            TvDatabase.Schedule sch = new TvDatabase.Schedule(idChannel, programName, startTime, endTime);
            sch.Persist();
            controller.OnNewSchedule(); //fires OnNewScheduleEvent. this has to be done in order to notify server of a new schedule
            
        }

        public void CancelSchedule(int idSchedule) {

            Schedule sch = Schedule.Retrieve(idSchedule);

            sch.Canceled = DateTime.Now;
            sch.Delete();
         }


    }//class

}

using System;
using System.IO;


namespace Mompt
{
	
	public class Log{
		
		private static String  path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Team MediaPortal", "MediaPortal TV Server", "log", "MoMPt.txt");

		public static void Clear() {
			TextWriter tw = new StreamWriter(path,false);
			 tw.WriteLine("Log file cleaned\n\n");
			 tw.Close();
		}
		
		public static void Print(String msg){
			TextWriter tw = new StreamWriter(path,true);
             tw.Write(DateTime.Now + "  ");
			 tw.WriteLine(msg);
			 tw.Close();
		}

        internal static void Exception(Exception e) {
            Print("Source: " + e.Source);
            Print("Message: " + e.Message);
            Print("Trace: " + e.StackTrace );
            Print("TargetSite: " + e.TargetSite);
        }
    }
}

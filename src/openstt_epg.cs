/*
 * Reads the TV database through a TvBusinessLayer and turns its channels, and the programs of one
 * named channel within a time window, into arrays of plain ChannelInfo and ProgramInfo values.
 */
using System;
using System.Collections;
using TvDatabase;
using System.Collections.Generic;

namespace Mompt
{
    class OurEpg
    {
        TvBusinessLayer layer;
     
        public OurEpg()
        {
            layer = new TvBusinessLayer();
        }

        public ChannelInfo[] GetChannelList()
        {
            IList channels = layer.Channels;
            ChannelInfo channel;
            ArrayList list = new ArrayList();

            // One struct local is refilled on each pass; because ChannelInfo is a value type, each
            // Add boxes its own copy, so earlier entries are not overwritten.
            foreach (Channel entry in channels)
            {
                channel.channel_icon = "icon";
                channel.channel_ID = entry.IdChannel;
                channel.channel_name = entry.Name;
                channel.channel_num = entry.ToString();
                list.Add(channel);
            }
            // ToArray with the element type gives a typed array that the cast turns into
            // ChannelInfo[]; with no channels the result is an empty array.
            ChannelInfo[] info = (ChannelInfo[])list.ToArray(typeof(ChannelInfo));
            return info;
        }

        public ProgramInfo[] GetProgramList(String channel_name, DateTime startTime, DateTime endTime)
        {
            Channel channel = layer.GetChannelByName(channel_name);
            IList programs = layer.GetPrograms(channel, startTime, endTime);           
            ProgramInfo program;
            ArrayList list = new ArrayList();

            foreach (Program entry in programs)
            {
                program.title = entry.Title;
                // Times become strings through DateTime.ToString(), so their format follows the
                // server's current culture.
                program.start_time = entry.StartTime.ToString();
                program.end_time = entry.EndTime.ToString();
                program.genre = entry.Genre;
                program.description = entry.Description;
                program.id_channel = entry.IdChannel;
                program.id_program = entry.IdProgram;
                list.Add(program);
            }
            ProgramInfo[] info = (ProgramInfo[])list.ToArray(typeof(ProgramInfo));
            return info;
        }
    }
}

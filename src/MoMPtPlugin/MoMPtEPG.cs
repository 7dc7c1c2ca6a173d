/*
 * Reads the channels, and the programmes in a time window, from the TV server database through
 * TvBusinessLayer. It copies them into arrays of ChannelInfo and ProgramInfo values that other
 * code can pass on or write to files. Each call queries the business layer afresh; nothing is
 * cached between calls.
 */
using Mompt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using Gentle.Framework;
using TvDatabase;
using System.Collections;

namespace Mompt
{
    public class MoMPtEPG
    {
        private TvBusinessLayer layer;
        public MoMPtEPG()
        {
            this.layer = new TvBusinessLayer();
        }

        /// <summary>
        /// Every channel gets the placeholder icon "icon", and its number is filled from
        /// channel.ToString(). An empty channel list yields an empty array.
        /// </summary>
        public ChannelInfo[] GetChannelList()
        {
            IList channels = layer.Channels;
            ChannelInfo channelInfo;
            ArrayList list = new ArrayList();
            // channelInfo is assigned field by field without new, so it is a struct. Each Add
            // boxes a copy, which means reusing the variable does not change entries already in
            // the list.
            foreach (Channel channel in channels)
            {
                channelInfo.channel_icon = "icon";
                channelInfo.channel_ID = channel.IdChannel;
                channelInfo.channel_name = channel.Name;
                channelInfo.channel_num = channel.ToString();
                list.Add(channelInfo);
            }
            // ToArray with the element type unboxes the entries into a typed array; a plain
            // ToArray would return object[].
            ChannelInfo[] channelList = (ChannelInfo[])list.ToArray(typeof(ChannelInfo));
            return channelList;
        }

        /// <summary>
        /// Looks up the channel by name, then the programmes between startTime and endTime. Times
        /// are turned into strings with ToString, so their format follows the current culture.
        /// </summary>
        public ProgramInfo[] GetProgramList(string channel_name, DateTime startTime, DateTime endTime)
        {
            Channel channel = layer.GetChannelByName(channel_name);
            IList programs = layer.GetPrograms(channel, startTime, endTime);
            ProgramInfo programInfo;
            ArrayList list = new ArrayList();
            foreach (Program program in programs)
            {
                programInfo.title = program.Title;
                programInfo.start_time = program.StartTime.ToString();
                programInfo.end_time = program.EndTime.ToString();
                programInfo.genre = program.Genre;
                programInfo.description = program.Description;
                programInfo.id_channel = program.IdChannel;
                programInfo.id_program = program.IdProgram;
                list.Add(programInfo);
            }
            ProgramInfo[] programList = (ProgramInfo[])list.ToArray(typeof(ProgramInfo));
            return programList;
        }
    }
}

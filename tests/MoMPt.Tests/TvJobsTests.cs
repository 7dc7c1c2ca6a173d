/*
 * Drives the TV side of the host server through the xUnit fixture shared by the "host" collection:
 * live timeshift on a channel, the channel and programme guide, the scheduler, and the recordings
 * made while a timeshift runs. State persists across tests in the fixture, such as the active
 * timeshift, scheduled items and the recordings folder, so each test either sets up what it needs
 * or stops what it started.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Mompt.Tests
{
    /// <summary>
    /// Joining the "host" collection makes xUnit inject the one shared HostFixture and keeps these
    /// tests from running in parallel with the other classes in that collection.
    /// </summary>
    [Collection("host")]
    public class TvJobsTests
    {
        private readonly HostFixture host;

        public TvJobsTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void LiveTvStartsOnAKnownChannelAndStops()
        {
            int news = host.ChannelId("News 24");
            CapturingResult capture = host.Server.StartTimeshift(news);
            Assert.Equal(0, capture.result);
            Assert.Equal("rtsp://" + System.Net.Dns.GetHostName() + "/channel" + news, capture.rtsp_url);

            // 9999 serves as an id outside the fixture's channels; a failed start must give a
            // nonzero result together with an empty URL.
            CapturingResult unknown = host.Server.StartTimeshift(9999);
            Assert.NotEqual(0, unknown.result);
            Assert.Equal("", unknown.rtsp_url);

            host.Server.StopTimeshift();
            // RecorderStart answers false once the timeshift is stopped, so recording depends on
            // an active timeshift.
            Assert.False(host.Server.RecorderStart());
        }

        [Fact]
        public void GuideListsChannelsAndAChannelsProgrammesInAPeriod()
        {
            // Both sides are sorted so the check ignores the order in which channels are returned.
            Assert.Equal(new[] { "News 24", "Sport Plus" }, host.Server.ChannelList().Select(channel => channel.channel_name).OrderBy(name => name));

            // Only the two programmes of this channel that fall in the given window are expected
            // back.
            ProgramInfo[] programs = host.Server.ProgramList("News 24", "2026-12-11 06:30", "2026-12-11 08:00");
            Assert.Equal(new[] { "Early News", "Weather" }, programs.Select(program => program.title).OrderBy(title => title));
            ProgramInfo weather = programs.Single(program => program.title == "Weather");
            // Parsing both sides compares instants rather than the server's exact time format.
            Assert.Equal(DateTime.Parse("2026-12-11 07:00"), DateTime.Parse(weather.start_time));
            Assert.Equal(DateTime.Parse("2026-12-11 07:15"), DateTime.Parse(weather.end_time));
            Assert.Equal("News", weather.genre);
            Assert.Equal("Forecast", weather.description);
            Assert.Equal(host.ChannelId("News 24"), weather.id_channel);
        }

        [Fact]
        public void SchedulesAreAddedListedAndCanceled()
        {
            int sport = host.ChannelId("Sport Plus");
            host.Server.SchedulerAdd(sport, "Cup Final", "2026-12-20 20:00", "2026-12-20 22:00");
            // Single fails if no schedule or several schedules carry this name.
            ScheduleInfo schedule = host.Server.ScheduleList().Single(s => s.programName == "Cup Final");
            Assert.Equal(sport, schedule.idChannel);
            Assert.Equal(DateTime.Parse("2026-12-20 20:00"), DateTime.Parse(schedule.startTime));
            Assert.Equal(DateTime.Parse("2026-12-20 22:00"), DateTime.Parse(schedule.endTime));

            host.Server.SchedulerCancel(schedule.idSchedule);
            Assert.DoesNotContain(host.Server.ScheduleList(), s => s.idSchedule == schedule.idSchedule);

            // Start and stop return nothing to check, so they are verified only through the
            // messages the host writes to its output.
            host.Server.SchedulerStart();
            host.Server.SchedulerStop();
            HostFixture.WaitFor(() => host.Output.Contains("TV server: new schedule")
                && host.Output.Contains("TV server: scheduler started") && host.Output.Contains("TV server: scheduler stopped"));
        }

        [Fact]
        public void RecordingsAreNamedByDateThenListedWithTheirUrlAndDeleted()
        {
            // Clearing the folder lets the date-based name start without a suffix; the true flag
            // removes the contents too.
            if (Directory.Exists(Recordings))
                Directory.Delete(Recordings, true);
            // Listing after the files are gone drops rows whose files are missing, as the checks
            // below show, so old rows cannot clash with the new names.
            host.Server.RecordingList();
            host.Server.StartTimeshift(host.ChannelId("News 24"));
            DateTime today = DateTime.Today;
            // Parts are not zero-padded, so month 3 appears as "3", not "03".
            string name = "mompt-" + today.Year + "-" + today.Month + "-" + today.Day;

            Assert.True(host.Server.RecorderStart());
            Assert.True(File.Exists(Path.Combine(Recordings, name + ".ts")));
            host.Server.RecordingStop();
            // A second recording on the same day gets "_1" appended rather than overwriting the
            // first file.
            Assert.True(host.Server.RecorderStart());
            Assert.True(File.Exists(Path.Combine(Recordings, name + "_1.ts")));
            host.Server.RecordingStop();
            host.Server.StopTimeshift();

            // fileName holds the name without ".ts".
            RecordingInfo first = host.Server.RecordingList().Single(r => r.fileName == name);
            RecordingInfo second = host.Server.RecordingList().Single(r => r.fileName == name + "_1");
            Assert.Equal(host.ChannelId("News 24"), first.idChannel);
            Assert.Equal("mompt", first.title);
            Assert.EndsWith("/" + name + ".ts", host.Server.GetRecordingUrl(first.idRecording));

            // a recording whose file is gone leaves the list, and its row too: the file back does not return it
            File.Move(Path.Combine(Recordings, name + "_1.ts"), Path.Combine(Recordings, "kept"));
            Assert.DoesNotContain(host.Server.RecordingList(), r => r.idRecording == second.idRecording);
            File.Move(Path.Combine(Recordings, "kept"), Path.Combine(Recordings, name + "_1.ts"));
            Assert.DoesNotContain(host.Server.RecordingList(), r => r.idRecording == second.idRecording);

            // Deleting removes both the file on disk and the listed row.
            host.Server.DeleteRecording(first.idRecording);
            Assert.False(File.Exists(Path.Combine(Recordings, name + ".ts")));
            Assert.DoesNotContain(host.Server.RecordingList(), r => r.idRecording == first.idRecording);
        }

        /// <summary>
        /// The folder the recorder writes into under the fixture's run folder; the VLC tests read
        /// the same path.
        /// </summary>
        private static string Recordings
        {
            get { return Path.Combine(HostFixture.RunFolder, "recordings"); }
        }
    }
}

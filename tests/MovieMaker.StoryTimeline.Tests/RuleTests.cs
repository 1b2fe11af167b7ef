using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.PropertyEditModel;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using Xunit;
using static MovieMaker.Bridge.Models.ProjectOperStatus;
using SpeedUtil = MovieMaker.StoryTimeline.TimeLine.SpeedUtil;

namespace MovieMaker.StoryTimeline.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    [Collection("Engine")]
    public class RuleTests
    {
        private readonly Engine m_engine = new Engine();

        [Fact]
        public void UndoAndRedoWithNothingToTakeBackDoNothing()
        {
            ApiClient.Undo();
            ApiClient.Redo();

            Assert.Empty(m_engine.Events);
            Assert.Equal((false, false), (ApiClient.CanUndo(), ApiClient.CanRedo()));
            Assert.False(ApiClient.ProjectChanged());
        }

        [Fact]
        public void AnEditAfterUndoDropsTheRedo()
        {
            m_engine.AddClips(100);
            ApiClient.Undo();

            m_engine.AddClips(50);

            Assert.False(ApiClient.CanRedo());
        }

        [Theory]
        [InlineData(null, "Cannot open")]
        [InlineData("null", "Not a project")]
        public async Task RestoreOfAMissingOrForeignFileFailsAndKeepsTheProject(string content, string reason)
        {
            m_engine.AddClips(100);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mmm");
            if (content != null)
            {
                File.WriteAllText(file, content);
            }

            var reply = await ApiClient.RestoreProject(file, false);
            File.Delete(file);

            Assert.NotEqual(1, reply.Code);
            Assert.StartsWith(reason, reply.Msg);
            Assert.Contains(file, reply.Msg);
            Assert.Empty(m_engine.Events);
            Assert.Equal(99, ApiClient.GetProjectTotalTime());
            Assert.True(ApiClient.IsNewProject());
        }

        [Fact]
        public async Task AnAutosaveOpensAsAnUnsavedChangedProject()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mmm");
            File.WriteAllText(file, "{\"Clips\":[]}");

            Assert.Equal(1, (await ApiClient.RestoreProject(file, true)).Code);
            File.Delete(file);

            Assert.True(ApiClient.IsNewProject());
            Assert.True(ApiClient.ProjectChanged());
        }

        [Fact]
        public void SaveFailsWithoutAPathOrWhenTheFileCannotBeWritten()
        {
            m_engine.AddClips(100);

            Assert.False(ApiClient.SaveProject());
            Assert.False(ApiClient.SaveProject("/nonexistent-dir/x.mmm"));

            Assert.True(ApiClient.IsNewProject());
            Assert.True(ApiClient.ProjectChanged());
        }

        [Theory]
        [InlineData(0, 4)]
        [InlineData(150, 199)]
        [InlineData(-20, 30)]
        public void ASplitTooShortOrOutsideTheClipChangesNothing(int segmentIn, int segmentOut)
        {
            var clip = m_engine.AddClips(100)[0];

            ApiClient.MediaFullSplit(clip, new List<Tuple<int, int, string, string>> { Tuple.Create(segmentIn, segmentOut, "", "") });

            Assert.Empty(m_engine.Events);
            Assert.Equal(("0", "99"), (clip.In, clip.Out));
            Assert.Equal(99, ApiClient.GetProjectTotalTime());
        }

        [Theory]
        [InlineData(30, 30)]
        [InlineData(-5, 0)]
        [InlineData(500, 99)]
        public void EditsReportThePlayHeadSeekedWithinTheProject(int frame, int expected)
        {
            var clip = m_engine.AddClips(100)[0];
            ApiClient.Seek(frame);

            ApiClient.MediaFullSplit(clip, new List<Tuple<int, int, string, string>> { Tuple.Create(0, 49, "", ""), Tuple.Create(50, 99, "", "") });

            Assert.All(m_engine.Events, e => Assert.Equal(expected, e.SeekTime));
        }

        [Theory]
        [InlineData("-2:/media/a.mp4", "2X", true, 2.0)]
        [InlineData("0.5:/media/a.mp4", "0.5X", false, 0.5)]
        [InlineData("-1:/media/a.mp4", "", true, 1.0)]
        [InlineData(@"C:\media\a.mp4", "", false, 1.0)]
        public void SpeedAndReverseAreReadFromTheResource(string resource, string param, bool reverse, double speed)
        {
            Assert.Equal((param, reverse, speed), (SpeedUtil.GetSpeedParam(resource), SpeedUtil.GetIsReverse(resource), SpeedUtil.GetSpeedValue(resource)));
        }

        [Fact]
        public void ASpeedChangeKeepsAReversedClipReversed()
        {
            var clip = m_engine.AddClips(100)[0];
            var forward = new SpeedEditPropertiesModel { MediaSpeed = 1 };
            ApiClient.SetMedisSpeedReverse(clip, forward, new SpeedEditPropertiesModel { MediaSpeed = 1, MediaIsReverse = true });
            var src = new SpeedEditPropertiesModel { MediaIsReverse = SpeedUtil.GetIsReverse(clip.Resource), MediaSpeed = SpeedUtil.GetSpeedValue(clip.Resource) };
            m_engine.Events.Clear();

            ApiClient.SetMedisSpeedReverse(clip, src, new SpeedEditPropertiesModel { MediaSpeed = 4, MediaIsReverse = true });

            Assert.Equal(Tuple.Create(4.0, false), (Tuple<double, bool>)(object)Assert.Single(m_engine.Events).Tag);
            Assert.Equal("-4:/media/a.mp4", clip.Resource);
        }

        [Fact]
        public void EmptyTracksStopAtNineAndOnlyEmptyOnesAreDeleted()
        {
            m_engine.AddText(0, 50);
            for (int i = 0; i < 9; i++)
            {
                m_engine.AddEmptyTrack();
            }
            Assert.Equal(8, m_engine.Events.Count(e => e.Status == TrackAdd));
            m_engine.Events.Clear();

            for (int i = 0; i < 9; i++)
            {
                m_engine.DeleteEmptyTrack();
            }

            Assert.Equal(8, m_engine.Events.Count(e => e.Status == TrackDelete));
            Assert.DoesNotContain(m_engine.Events, e => e.TrackContent?.ID == "Track1");
        }

        [Fact]
        public void TheClipboardKeepsTheClipAsItWasWhenCopied()
        {
            var clip = m_engine.AddClips(100)[0];
            ClipboardHelper.Instance.SetData(clip as object);

            ApiClient.MediaFullSplit(clip, new List<Tuple<int, int, string, string>> { Tuple.Create(0, 49, "", "") });

            Assert.Equal("99", ((AddClipContent)ClipboardHelper.Instance.GetData()).Out);
        }

        [Fact]
        public void PastingTheSameCopyTwiceGivesTwoNewClips()
        {
            var clip = m_engine.AddClips(100)[0];
            var copy = ClipboardHelper.Instance.SetData(clip);

            ApiClient.BatchPasteClips(0, new List<AddClipContent> { copy }, null);
            ApiClient.BatchPasteClips(0, new List<AddClipContent> { copy }, null);

            var ids = m_engine.Events.Where(e => e.Status == MedisAdd).Select(e => e.ClipContent.ID).ToList();
            Assert.Equal(2, ids.Distinct().Count(id => id != clip.ID));
            Assert.Equal(clip.ID, copy.ID);
            Assert.Equal(299, ApiClient.GetProjectTotalTime());
        }
    }
}

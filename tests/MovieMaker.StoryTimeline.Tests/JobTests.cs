/*
 * Runs one editing job at a time through the static ApiClient calls the timeline uses, then reads
 * the outcome from the events that the Engine sink collects, from the replies, and from project
 * queries. Each test starts from the empty project that Engine sets up. AddClips clears the events
 * after adding, so each assertion sees only what the job itself raised. The collection attribute
 * keeps these tests from running in parallel with other tests that share the static engine. Frame
 * ranges are inclusive: a 100-frame clip spans In 0 to Out 99.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MovieMaker.Bridge;
using MovieMaker.Bridge.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.PropertyEditModel;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using Xunit;
using static MovieMaker.Bridge.Models.ProjectOperStatus;
using SpeedUtil = MovieMaker.StoryTimeline.TimeLine.SpeedUtil;

namespace MovieMaker.StoryTimeline.Tests
{
    /// <summary>
    /// One test a job, through ApiClient as the timeline calls it; the result read from the events and replies.
    /// </summary>
    [Collection("Engine")]
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test re-registers the modules and
        /// gets a new event list.
        /// </summary>
        private readonly Engine engine = new Engine();

        [Fact]
        public void SplitTrimsTheClipToTheFirstSegmentAndAddsTheRest()
        {
            var clip = engine.AddClips(100)[0];

            // The two segments 0–39 and 40–99 together cover the whole 100-frame clip.
            ApiClient.MediaFullSplit(clip, new List<Tuple<int, int, string, string>> { Tuple.Create(0, 39, "", ""), Tuple.Create(40, 99, "", "") });

            // The original clip is trimmed to the first segment in place, and the second segment
            // arrives as a new clip.
            Assert.Equal(new[] { MedisTrim, MedisAdd, AfterFullSplit }, engine.Statuses);
            Assert.Equal((clip.ID, "0", "39"), (engine.Events[0].ClipContent.ID, engine.Events[0].ClipContent.In, engine.Events[0].ClipContent.Out));
            var second = engine.Events[1].ClipContent;
            Assert.NotEqual(clip.ID, second.ID);
            // The new clip starts on the timeline at frame 40, matching its In, so there is no
            // gap.
            Assert.Equal(("40", "99", 40), (second.In, second.Out, second.BeginTime));
            // The total is still 99, the last frame index of the 100 frames.
            Assert.Equal(99, ApiClient.GetProjectTotalTime());
        }

        [Fact]
        public void SpeedAndReverseRewriteTheResourceAndTheLength()
        {
            var clip = engine.AddClips(100)[0];
            // Reads the current speed and direction from the resource string, the way the timeline
            // builds the source state.
            var src = new SpeedEditPropertiesModel { MediaIsReverse = SpeedUtil.GetIsReverse(clip.Resource), MediaSpeed = SpeedUtil.GetSpeedValue(clip.Resource) };

            ApiClient.SetMedisSpeedReverse(clip, src, new SpeedEditPropertiesModel { MediaSpeed = 2, MediaIsReverse = true });

            var e = Assert.Single(engine.Events);
            Assert.Equal(MedisSpeedChange, e.Status);
            // Tag is cast through object to get the applied speed and reverse flag.
            Assert.Equal(Tuple.Create(2.0, true), (Tuple<double, bool>)(object)e.Tag);
            // The speed is written as a prefix on the path, and the minus sign marks reverse.
            Assert.Equal("-2:/media/a.mp4", e.ClipContent.Resource);
            Assert.Equal(("2X", true), (SpeedUtil.GetSpeedParam(e.ClipContent.Resource), SpeedUtil.GetIsReverse(e.ClipContent.Resource)));
            // 100 frames at twice the speed gives 50.
            Assert.Equal(50, e.TotalTime);
        }

        [Fact]
        public void NewProjectClearsTheTimelineAndTheHistory()
        {
            engine.AddClips(100);
            var ratio = new AspectRatioModel();

            Assert.True(ApiClient.CreateProject(ratio));

            // The same ratio instance is passed on in the aspect-ratio event.
            Assert.Equal(new[] { CleanStoryTimeline, AfterChangeAspectRatio, AfterCreateProject }, engine.Statuses);
            Assert.Same(ratio, engine.Events[1].AspectRatio);
            Assert.Equal(0, ApiClient.GetProjectTotalTime());
            Assert.True(ApiClient.IsNewProject());
            Assert.False(ApiClient.ProjectChanged());
            Assert.False(ApiClient.CanUndo());
        }

        [Fact]
        public async Task OpenAProjectRebuildsTheTimelineFromTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mmm");
            // A minimal project with one 80-frame clip "c1" that uses frames 0–79.
            File.WriteAllText(file, "{\"Clips\":[{\"ID\":\"c1\",\"RawModel\":{\"FpsLength\":80},\"In\":\"0\",\"Out\":\"79\",\"Resource\":\"/media/a.mp4\"}]}");

            var reply = await ApiClient.RestoreProject(file, false);
            // The file is deleted only after the awaited restore has read it.
            File.Delete(file);

            Assert.Equal(1, reply.Code);
            // Only the first two events are compared, because the restore may raise more.
            Assert.Equal(new[] { CleanStoryTimeline, AfterRestoreProject }, engine.Statuses.Take(2).ToArray());
            // The event carries the length 80, while GetProjectTotalTime below answers with the
            // last frame, 79.
            Assert.Equal(80, engine.Events[1].TotalTime);
            // Restored takes the Media group from the list in the last restore event's Tag.
            var add = Assert.Single(engine.Restored(RestoreEnum.Media));
            Assert.Equal((MedisAdd, "c1"), (add.Status, add.ClipContent.ID));
            Assert.Equal(79, ApiClient.GetProjectTotalTime());
            Assert.False(ApiClient.IsNewProject());
            Assert.False(ApiClient.ProjectChanged());
        }

        [Fact]
        public void SaveWritesTheProjectFileAndClearsTheChangedFlag()
        {
            var clip = engine.AddClips(100)[0];
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mmm");

            Assert.True(ApiClient.SaveProject(file));

            string saved = File.ReadAllText(file);
            File.Delete(file);
            // The saved JSON is indented with a space after each colon, which these substring
            // checks depend on.
            Assert.Contains("\"ID\": \"" + clip.ID + "\"", saved);
            Assert.Contains("\"Out\": \"99\"", saved);
            Assert.False(ApiClient.ProjectChanged());
            Assert.False(ApiClient.IsNewProject());
        }

        [Fact]
        public void UndoTakesTheEditBackAndRedoRestoresIt()
        {
            var clip = engine.AddClips(100)[0];
            Assert.True(ApiClient.CanUndo());

            ApiClient.Undo();

            // Undo reports the earlier state as a restore event with an empty Media group.
            Assert.Empty(engine.Restored(RestoreEnum.Media));
            Assert.Equal(0, ApiClient.GetProjectTotalTime());
            Assert.Equal((false, true), (ApiClient.CanUndo(), ApiClient.CanRedo()));
            // Clears the undo events so that the checks below see only what Redo raises.
            engine.Events.Clear();

            ApiClient.Redo();

            Assert.Equal(clip.ID, Assert.Single(engine.Restored(RestoreEnum.Media)).ClipContent.ID);
            Assert.Equal(99, ApiClient.GetProjectTotalTime());
            Assert.Equal((true, false), (ApiClient.CanUndo(), ApiClient.CanRedo()));
        }

        [Fact]
        public void SeekPlayAndPauseReachThePreviewAndItsListeners()
        {
            engine.AddClips(100);
            var progress = new List<PlayProgressInfo>();
            var states = new List<PlayStatus>();
            // Subscribes progress and status listeners to the main preview under the source
            // "test".
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Preview.AddMainPreviewEvent",
                Data = new AddPreviewEvent { Source = "test", ProgressChanged = progress.Add, StatusChange = states.Add }
            });

            ApiClient.Seek(30);
            ApiClient.Play();
            Assert.Equal(PlayStatus.Playing, ApiClient.GetPlayStatus());
            ApiClient.Pause();

            Assert.Equal(PlayStatus.Pause, ApiClient.GetPlayStatus());
            Assert.Equal(new[] { PlayStatus.Playing, PlayStatus.Pause }, states.ToArray());
            // Only the seek reports progress: frame 30 of 100, from the timeline play item.
            var seek = Assert.Single(progress);
            Assert.Equal(("TimeLinePlayItem", 30, 100), (seek.Source, seek.CurrentFrameNo, seek.TotalFrameNo));
        }

        [Fact]
        public void CopyThenPasteAddsANewClipAtThePlayHead()
        {
            var clip = engine.AddClips(100)[0];
            ClipboardHelper.Instance.SetData(clip as object);

            var data = ClipboardHelper.Instance.GetData() as AddClipContent;
            // Pastes at frame 100, directly after the existing clip, which ends at 99.
            ApiClient.BatchPasteClips(100, new List<AddClipContent> { data }, new List<AudioClipContent>(), -1, "");

            Assert.Equal(new[] { MedisAdd, AfterBatchMaterialAdd }, engine.Statuses);
            var pasted = engine.Events[0].ClipContent;
            Assert.NotEqual(clip.ID, pasted.ID);
            // The copy keeps the resource and the In/Out range and begins at 100.
            Assert.Equal((clip.Resource, "0", "99", 100), (pasted.Resource, pasted.In, pasted.Out, pasted.BeginTime));
            // The two 100-frame clips cover frames 0–199, so the last frame is 199.
            Assert.Equal(199, ApiClient.GetProjectTotalTime());
        }
    }
}

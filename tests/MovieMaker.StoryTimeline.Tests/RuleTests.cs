/*
 * Pins the smaller rules that the jobs depend on: how speed and direction are parsed from a
 * resource prefix, how a second speed change treats a clip that is already reversed, and that the
 * clipboard is not affected by later edits. Like JobTests, it runs in the Engine collection so it
 * gets a fresh project without parallel runs.
 */
using System;
using System.Collections.Generic;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.PropertyEditModel;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using Xunit;
using SpeedUtil = MovieMaker.StoryTimeline.TimeLine.SpeedUtil;

namespace MovieMaker.StoryTimeline.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    [Collection("Engine")]
    public class RuleTests
    {
        private readonly Engine engine = new Engine();

        /// <summary>
        /// A positive prefix gives the speed and an "X" label; a "-1" prefix means reversed at
        /// normal speed with no label; a path without a prefix falls back to forward at 1.
        /// </summary>
        [Theory]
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
            var clip = engine.AddClips(100)[0];
            var forward = new SpeedEditPropertiesModel { MediaSpeed = 1 };
            // First reverses the clip at normal speed, which rewrites clip.Resource in place.
            ApiClient.SetMedisSpeedReverse(clip, forward, new SpeedEditPropertiesModel { MediaSpeed = 1, MediaIsReverse = true });
            var src = new SpeedEditPropertiesModel { MediaIsReverse = SpeedUtil.GetIsReverse(clip.Resource), MediaSpeed = SpeedUtil.GetSpeedValue(clip.Resource) };
            engine.Events.Clear();

            ApiClient.SetMedisSpeedReverse(clip, src, new SpeedEditPropertiesModel { MediaSpeed = 4, MediaIsReverse = true });

            // The Tag's flag is false although the target is reversed, because the source was
            // already reversed; the resource keeps its minus sign.
            Assert.Equal(Tuple.Create(4.0, false), (Tuple<double, bool>)(object)Assert.Single(engine.Events).Tag);
            Assert.Equal("-4:/media/a.mp4", clip.Resource);
        }

        [Fact]
        public void TheClipboardKeepsTheClipAsItWasWhenCopied()
        {
            var clip = engine.AddClips(100)[0];
            ClipboardHelper.Instance.SetData(clip as object);

            // The split trims the live clip to frames 0–49.
            ApiClient.MediaFullSplit(clip, new List<Tuple<int, int, string, string>> { Tuple.Create(0, 49, "", "") });

            // The clipboard still reports Out 99, so it holds a copy that the split does not
            // change.
            Assert.Equal("99", ((AddClipContent)ClipboardHelper.Instance.GetData()).Out);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using MovieMaker.Bridge;
using MovieMaker.Bridge.Models;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Stubs;
using Xunit;

namespace MovieMaker.StoryTimeline.Tests
{
    /// <summary>
    /// Entry and the modules are static singletons: every test that uses them runs in this collection, one at a time.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// A fresh empty project, registered as the program does, and the events the engine raises.
    /// </summary>
    public class Engine
    {
        public Engine()
        {
            EditorModules.Register();
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.SetProjectOperEvent",
                Data = new ProjectOperEventEntity { OnProjectOperEvent = Events.Add }
            });
        }

        public List<ProjectOperEntity> Events { get; } = new List<ProjectOperEntity>();

        public ProjectOperStatus[] Statuses => Events.Select(e => e.Status).ToArray();

        /// <summary>
        /// Setup: appends video clips of the given lengths with the payload ApiClient.PackMedia sends; returns the live clips.
        /// </summary>
        public List<AddClipContent> AddClips(params int[] lengths)
        {
            var materials = lengths.Select(n => new MaterialModel
            {
                _Type = MaterialType.Media,
                Category = MediaType.Videos,
                SourceFileAddress = "/media/a.mp4",
                FpsLength = n
            }).ToList();
            Entry.Instance.CallApi(new RequestEntity
            {
                Path = "Project.MaterialAddFromMaterial",
                Data = new BatchMaterialAddEntity { Media = new BatchMediaAddEntity { Materials = materials, Index = -1, TitleIndex = -1 } }
            });
            var clips = Events.Where(e => e.Status == ProjectOperStatus.MedisAdd).Select(e => e.ClipContent).ToList();
            Events.Clear();
            return clips;
        }

        /// <summary>
        /// The operations of one group of the last AfterRestoreProject event.
        /// </summary>
        public List<ProjectOperEntity> Restored(RestoreEnum group)
        {
            var restore = Events.Last(e => e.Status == ProjectOperStatus.AfterRestoreProject);
            return ((List<RestoreProjectEntity>)restore.Tag).Single(r => r.Type == group).ProjectOpers;
        }
    }
}

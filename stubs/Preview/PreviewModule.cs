// Stand-in for the editor's preview player, the module behind the bridge paths "Preview.*":
// keeps the current frame, the play status and the registered callbacks; renders nothing and does not advance.
using System;
using System.Collections.Generic;
using System.Linq;
using MovieMaker.Bridge.Models;
using MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Stubs.Preview
{
    public class PreviewModule
    {
        private readonly List<AddPreviewEvent> subscribers = new List<AddPreviewEvent>();

        /// <summary>
        /// The current frame: the play head.
        /// </summary>
        public int Frame { get; set; }

        public PlayStatus Status { get; private set; } = PlayStatus.Pause;

        /// <summary>
        /// The project length in frames, given by the project engine.
        /// </summary>
        public Func<int> GetLength { get; set; } = () => 0;

        public ResponseEntity Handle(string method, RequestEntity request)
        {
            switch (method)
            {
                case "AddMainPreviewEvent":
                    subscribers.Add((AddPreviewEvent)request.Data);
                    break;
                case "SeekMainPreview":
                    var seek = (PreviewSeekRequestEntity)request.Data;
                    int length = GetLength();
                    Frame = Math.Max(0, Math.Min(seek.Frame, length - 1));
                    var info = new PlayProgressInfo { Source = seek.Source, CurrentFrameNo = Frame, TotalFrameNo = length };
                    subscribers.ToList().ForEach(s => s.ProgressChanged?.Invoke(info));
                    break;
                case "PauseMainPreview":
                    var pause = (PauseRequestEntity)request.Data;
                    if (Status == PlayStatus.Playing)
                    {
                        SetStatus(PlayStatus.Pause, pause.NotifyStatus);
                    }
                    pause.ExecFinish?.Invoke();
                    break;
                case "PlayMainPreview":
                    SetStatus(PlayStatus.Playing, true);
                    break;
                case "MainPreviewStatus":
                    return new ResponseEntity { Code = 1, Data = Status };
            }
            return new ResponseEntity { Code = 1 };
        }

        private void SetStatus(PlayStatus status, bool notify)
        {
            Status = status;
            if (notify)
            {
                subscribers.ToList().ForEach(s => s.StatusChange?.Invoke(status));
            }
        }
    }
}

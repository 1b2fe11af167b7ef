/*
 * Keeps an ordered list of thumbnail entries for one timeline clip and fills in missing pictures
 * on a background task that runs ffmpeg. GetImage stores the frame range and step, scaled by
 * playback speed, then cancels any running work. InitThumbCache builds one entry per step, using
 * the existing PNG for that frame or a default image. InitThumbImage hands a sorted copy to
 * initAction once. Restart then decodes each missing frame, sending finished entries one at a time
 * through imageAction. The list is shared between the caller and the task under a reader-writer
 * lock, and the status flags gate which step may run next.
 */
using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.StoryTimeline.TimeLine.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MovieMaker.Common.Utls;

namespace MovieMaker.StoryTimeline.TimeLine.Cache
{
    //1.0 索引数量: 每秒1格,直接按时间分段.
    //2.0 缩放比例: 1倍显示2分钟的图,2倍显示4分钟的图,3倍显示8分钟的图...
    public class ThumbImageCache : IDisposable
    {
        #region private memeber
        private string ffmpegPath;
        /// <summary>
        /// Per-source folder in which thumbnails are named after their frame, such as 250.png;
        /// clips that share a SourceID share this folder.
        /// </summary>
        private string outputDir;
        private string resourceFile;
        private AddClipContent clipContent;
        private string defaultThumbImage;

        /// <summary>
        /// 缩略图数据生成完成后,通知初始化界面显示.
        /// </summary>
        private System.Action<List<ThumbImage>> imageAction;

        /// <summary>
        /// ffmpeg生成视频帧时回调齐帧数据.
        /// </summary>
        private System.Action<List<ThumbImage>> initAction;

        /// <summary>
        /// 缩略图的缓存数据.
        /// </summary>
        private List<ThumbImage> imageCache;
        /// <summary>
        /// Guards the structure of imageCache (add, clear, sort, index). The properties of the
        /// ThumbImage entries are changed without it.
        /// </summary>
        private ReaderWriterLockSlim readerWriterLock;
        private IPCContainer m_ipcContainer;

        /// <summary>
        /// The decode task and its cancellation source; Cancel clears both, and StartFFmpeg
        /// recreates both.
        /// </summary>
        private Task task;
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// 缓存缩略图数据的开始帧数和持续时间
        /// </summary>
        private int startFPS;

        /// <summary>
        /// 持续时间
        /// </summary>
        private int duration;
        /// <summary>
        /// 增量
        /// </summary>
        private int inscrement;
        /// <summary>
        /// Chooses descending frame order (ThumbComparer) instead of ascending (ThumbImageComparer)
        /// whenever the list is sorted.
        /// </summary>
        private bool isReverse;

        private ILog m_logger;
        #endregion

        /// <summary>
        /// 是否缓存完成
        /// </summary>
        public bool IsComplete { get; private set; } = false;

        /// <summary>
        /// 是否正在运行
        /// </summary>
        public bool IsRun { get; private set; } = false;

        /// <summary>
        /// 解码Ffmpeg图片缓存数据完成
        /// </summary>
        public bool IsInitComplete { get; private set; } = false;

        /// <summary>
        /// 缩略图数据读取完成,并通知View初始化界面.
        /// 一旦初始化完成,即不能再缓存临时数据.防止释放掉.
        /// </summary>
        public bool IsInitThumbImage { get; private set; } = false;

        /// <summary>
        /// Clip唯一标识.用来区分文件放在不同目录下面.
        /// </summary>
        public string ClipID { get { return clipContent.ID; } }

        /// <summary>
        /// The range fields stay zero until GetImage runs, so InitThumbCache does nothing on a
        /// freshly built instance.
        /// </summary>
        public ThumbImageCache(AddClipContent content, Action<List<ThumbImage>> initAction, Action<List<ThumbImage>> imageAction, ILog in_logger)
        {
            this.clipContent = content;
            this.initAction = initAction;
            this.imageAction = imageAction;
            this.m_logger = in_logger;
            readerWriterLock = new ReaderWriterLockSlim();
            m_ipcContainer = Application.Current.GetService<IPCContainer>();

            //缓存参数
            resourceFile = clipContent.RawModel.PreviewPath;
            ffmpegPath = Path.Combine(PathUtils.AppPath, "ffmpeg.exe");

            //输出目录
            string dir = string.IsNullOrEmpty(clipContent.RawModel.SourceID) ? content.RawModel.ID : content.RawModel.SourceID;
            outputDir = Path.Combine(PathUtils.TimeLineCachePath, dir);
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            //初始化
            imageCache = new List<ThumbImage>();
            IsComplete = false;

            // A failure here leaves defaultThumbImage null, and File.Exists then returns false for
            // it.
            try
            {
                defaultThumbImage = ImageSourceHelper.GetThumbImage(clipContent.RawModel.ThumImagePath);
            }
            catch (System.Exception)
            {
            }

            if (File.Exists(defaultThumbImage))
            {
                var thumb = new ThumbImage();
                thumb.FPS = 0;
                thumb.ThumbFile = defaultThumbImage;
                thumb.IsDefault = true;
                thumb.IsArea = false;
            }
        }

        #region 缓存缩略图
        private System.Diagnostics.ProcessStartInfo CreateProcess(string command)
        {
            return new System.Diagnostics.ProcessStartInfo()
            {
                FileName = ffmpegPath,
                Arguments = command,
                UseShellExecute = false,
                CreateNoWindow = true
            };
        }

        /// <summary>
        /// Launches ffmpeg for one frame of the preview file without waiting for it; the caller
        /// polls and ends the process.
        /// </summary>
        private Process StartProcess(int start, string outputFile)
        {
            TimeSpan ts = TimeSpan.FromSeconds(TimeConverter.ConverterToTime(start));
            string time = string.Format("{0}:{1}:{2}.{3:000}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

            int widthInit = ImageSourceHelper.THUM_IMAGE_WIDTH, heightInit = ImageSourceHelper.THUM_IMAGE_HEIGHT;
            string args = string.Format(" -threads 2 -ss {0} -i \"{1}\" -vframes 1 -an -s {2}*{3} -n -f image2 \"{4}\"", time, resourceFile, widthInit, heightInit, outputFile);
            return Process.Start(CreateProcess(args));
        }

        /**
         * 外部操作:
         * 1.初始化缩略图数据,调用 InitThumbCache. 结束时会通知绘制界面.
         * 2.开始解码缩略图,调用 Restart;
         * 3.在拖动,缩放时候,需要通知隐藏及重绘.调用 GetImage 接口.
         * 内部操作:
         * 1.开启线程解码.
         * 2.生成1个数据缓存一个数据.
         * 3. 如果存在则不解码,发送数据,不存在则生成.
         */
        public void Cancel()
        {
            // The running loop holds its own copy of the token, so clearing the field here still
            // stops that loop at its next check.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource = null;
            }

            if (task != null)
            {
                // Only a finished task is disposed, since Task.Dispose throws on one that is still
                // running.
                if (task.IsCompleted)
                {
                    try
                    {
                        task.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            task = null;

            // Emptying the list and resetting every flag means Restart stays blocked until
            // InitThumbCache and InitThumbImage have both run again.
            bool isEnterWrite = EnterWriteLock();
            try
            {
                if (imageCache != null)
                {
                    imageCache.Clear();
                }
            }
            finally
            {
                ExitWrite(isEnterWrite);
            }

            this.IsInitComplete = false;
            this.IsInitThumbImage = false;
            this.IsRun = false;
            this.IsComplete = false;
        }

        private void StartFFmpeg()
        {
            int count = 0;
            bool isEnterRead = EnterReadLock();
            try
            {
                count = imageCache.Count;
            }
            finally
            {
                ExitRead(isEnterRead);
            }
            // An empty list means no init has happened; the list is built instead, and decoding
            // waits for a later Restart.
            if (count == 0)
            {
                InitCache(startFPS, duration, inscrement);
                return;
            }

            this.IsComplete = false;
            this.IsRun = true;

            //开始解图
            tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            // Background decode: each entry in the snapshot count is visited in list order, its
            // PNG is produced if missing, the entry is sent, and the loop paces itself.
            task = Task.Factory.StartNew(() =>
            {
                m_logger.Log(LogType.Info, $"clip {this.clipContent.ID} thumb count {count}");

                //如果是第一次,并没生成过缩略图,提前先生成一张
                if (Directory.GetFiles(outputDir).Length == 0 && !File.Exists(defaultThumbImage) && File.Exists(clipContent.RawModel.SourceFileAddress))
                {
                    // Only when the folder is empty and no default image exists, the engine is
                    // asked over IPC for a 0.png at the middle of the range (duration / 2 +
                    // startFPS).
                    SnapPicContent request = new SnapPicContent()
                    {
                        FileName = clipContent.RawModel.SourceFileAddress,
                        OutFile = Path.Combine(outputDir, "0.png"),
                        Position = duration / 2 + startFPS,
                        Profile = "hdv_720_25p"
                    };

                    var commandModel = m_ipcContainer.BuildCommand(MovieCommand.CREATE_SNAP_SHOT, request, true);
                    m_ipcContainer.Send(EPort.ENGINE, commandModel, 60000);
                }

                //只循环处理图片意外的数据,等待FFMPEG生成的数据发送到界面
                for (int i = 0; i < count; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    ThumbImage dataInfo = null;
                    // The index is checked under the lock because Cancel or InitCache can shrink
                    // the list while this loop runs.
                    bool isEnterItemRead = EnterReadLock();
                    try
                    {
                        dataInfo = i < imageCache.Count ? imageCache[i] : null;
                    }
                    finally
                    {
                        ExitRead(isEnterItemRead);
                    }

                    if (dataInfo != null)
                    {
                        string thumbFile = Path.Combine(outputDir, $"{dataInfo.FPS}.png");
                        if (!File.Exists(thumbFile))
                        {
                            Process p = StartProcess(dataInfo.FPS, thumbFile);
                            int times = 0;
                            // Polls every 100 ms while ffmpeg runs, no cancel arrives and the file
                            // is still absent; after 50 polls (about 5 seconds) it gives up.
                            while (p != null && (p.HasExited == false)
                                && !token.IsCancellationRequested && !File.Exists(thumbFile))
                            {

                                Task.Delay(100).Wait();

                                if (times >= 50)
                                {
                                    //ffmpeg start error
                                    break;
                                }
                                times++;
                            }

                            // The process is ended by its handle whether or not it produced a
                            // file, so no ffmpeg instance outlives its entry.
                            ProccessUtil.KillProccess(p.Handle.ToInt32());
                            p.Dispose();

                            // When no picture came out, the previous entry's file is copied in so
                            // the strip shows no gap; the first entry has no such fallback.
                            if (!File.Exists(thumbFile))
                            {
                                dataInfo.IsDefault = false;

                                if (i - 1 >= 0)
                                {
                                    ThumbImage fixItem = null;
                                    bool isEnterFixRead = EnterReadLock();
                                    try
                                    {
                                        if (imageCache?.Count >= i)
                                        {
                                            fixItem = imageCache[i - 1];
                                        }
                                    }
                                    finally
                                    {
                                        ExitRead(isEnterFixRead);
                                    }
                                    if (fixItem != null && File.Exists(fixItem.ThumbFile))
                                    {
                                        File.Copy(fixItem.ThumbFile, thumbFile, true);
                                    }

                                }
                            }
                        }

                        // A zero-length result is overwritten with the default image and not sent.
                        // Any file error also suppresses sending, though the entry is still
                        // pointed at the file.
                        if (File.Exists(thumbFile))
                        {
                            bool isSend = true;
                            try
                            {
                                FileInfo fi = new FileInfo(thumbFile);
                                if (fi.Length == 0)
                                {
                                    //确保不能生成空文件,至少空文件生成的读取需要2ms,严重影响界面生成的整体时间.
                                    File.Copy(defaultThumbImage, thumbFile, true);
                                    isSend = false;
                                }
                            }
                            catch (Exception)
                            {
                                isSend = false;
                            }

                            dataInfo.ThumbFile = thumbFile;
                            dataInfo.IsDefault = false;
                            //缩略图生成完成,通知绘制
                            if(isSend)
                                SendImage(dataInfo);
                        }

                        //发送图片太频繁,每5s播放有略顿感
                        int time = 0, max = 10;
                        //控制发送的速度.量大的时候.一次性发送太多,界面会处理不过来.
                        while (!token.IsCancellationRequested)
                        {
                            // Up to 10 sleeps of 10 ms, about 100 ms per entry, ending early on
                            // cancellation.
                            System.Threading.Thread.Sleep(10);
                            if (time >= max)
                            {
                                break;
                            }
                            time++;
                        }
                    }
                }

                // Skipped after a cancel so the flags that Cancel reset are not overwritten by
                // this stale run.
                if (!token.IsCancellationRequested)
                {
                    IsComplete = CheckComplete();
                    IsRun = false;
                }
            });
            // Runs only when the task faults; it logs the exception and clears IsRun unless a
            // cancel already reset state.
            task.ContinueWith(t =>
            {
                m_logger.Log(LogType.Error, $"clip {this.clipContent.ID} thumb decode exception.", t.Exception);
                if (!token.IsCancellationRequested)
                {
                    IsRun = false;
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 判断缓存是否全部生成,界面才决定生成图片,避免生成图片的过程中,nodata被Render刷掉了.难以判断.
        /// </summary>
        /// <returns></returns>
        private bool CheckComplete()
        {
            // An empty list counts as not complete; otherwise every entry must have left the
            // default state.
            bool complete = false;
            bool isEnterRead = EnterReadLock();
            try
            {
                if (imageCache.Count > 0)
                {
                    complete = !imageCache.Exists(t => t.IsDefault == true);
                }
            }
            finally
            {
                ExitRead(isEnterRead);
            }
            return complete;
        }
        #endregion

        #region 回调数据
        /// <summary>
        /// Each finished entry is delivered as a one-item list.
        /// </summary>
        private void SendImage(ThumbImage thumb)
        {
            if (imageAction != null)
            {
                imageAction.Invoke(new List<ThumbImage>() { thumb });
            }
        }

        public void Restart()
        {
            // Decoding starts only after both init steps, when not already running or complete,
            // and when the preview file exists.
            if (!IsComplete && !IsRun && IsInitComplete && IsInitThumbImage)
            {
                if (File.Exists(resourceFile))
                {
                    StartFFmpeg();
                }
            }
        }

        /// <summary>
        /// 启用读操作的锁
        /// </summary>
        /// <returns></returns>
        private bool EnterReadLock()
        {
            // Returns whether the lock was taken, so the matching exit releases only what was
            // entered. If entering throws, for example after Dispose, the caller goes on without
            // the lock.
            bool isEnterRead = false;
            try
            {
                readerWriterLock.EnterReadLock();
                isEnterRead = true;
            }
            catch (Exception)
            {
                isEnterRead = false;
            }
            return isEnterRead;
        }

        /// <summary>
        /// 退出读锁.使用时,尽量放在finaly里面退出.
        /// </summary>
        /// <param name="isEnterRead"></param>
        private void ExitRead(bool isEnterRead)
        {
            // Releases only when the paired enter succeeded; release errors are swallowed.
            if (isEnterRead)
            {
                try
                {
                    readerWriterLock.ExitReadLock();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        ///  启用写操作的锁
        /// </summary>
        private bool EnterWriteLock()
        {
            // Same contract as EnterReadLock, for exclusive access.
            bool isEnterWrite = false;
            try
            {
                readerWriterLock.EnterWriteLock();
                isEnterWrite = true;
            }
            catch (Exception)
            {
                isEnterWrite = false;
            }
            return isEnterWrite;
        }

        /// <summary>
        /// 退出写锁.使用时,尽量放在finaly里面退出.
        /// </summary>
        private void ExitWrite(bool isEnterWrite)
        {
            if (isEnterWrite)
            {
                try
                {
                    readerWriterLock.ExitWriteLock();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// 需要先初始化clip缓存数据.这样界面才将图片显示.  
        /// 每个NOCache的image.我缓存了.等界面访问他们的时候传过去.
        /// </summary>
        public void InitThumbImage()
        {
            // Runs once per init: it needs IsInitComplete and sets IsInitThumbImage even when the
            // list is empty or the callback throws.
            if (this.IsInitComplete && !this.IsInitThumbImage)
            {
                m_logger.Log(LogType.Info, $"clip {this.clipContent.ID} thumb init complete.");

                int count = imageCache.Count;
                if (count > 0)
                {
                    // The list is copied under the read lock so the callback gets its own list
                    // that later clears and sorts cannot touch.
                    var cloneList = new ThumbImage[count];
                    bool isEnterRead = EnterReadLock();
                    try
                    {
                        Array.Copy(imageCache.ToArray(), 0, cloneList, 0, count);
                    }
                    finally
                    {
                        ExitRead(isEnterRead);
                    }

                    List<ThumbImage> thumbList = cloneList.ToList();

                    // The copy is re-sorted with the same direction rule as InitCache before it
                    // goes to initAction.
                    IComparer<ThumbImage> thumbCompare = null;
                    if (isReverse)
                    {
                        thumbCompare = new ThumbComparer();
                    }
                    else
                    {
                        thumbCompare = new ThumbImageComparer();
                    }
                    thumbList.Sort(thumbCompare);

                    try
                    {
                        this.initAction.Invoke(thumbList);
                    }
                    catch (System.Exception ex)
                    {
                        m_logger.Log(LogType.Debug, $"clip {this.clipContent.ID} thumb init exception.", ex);
                    }
                }

                this.IsInitThumbImage = true;
            }
        }


        public void InitThumbCache()
        {
            // The non-zero checks keep InitCache from running before GetImage, and from a zero
            // step that would never advance its loop.
            if (!IsInitComplete && duration != 0 && inscrement != 0)
            {
                InitCache(startFPS, duration, inscrement);
            }
        }

        /// <summary>
        /// 缩略图的缓存数据初始化
        /// 缓存图片按升序排列.
        /// </summary>     
        private void InitCache(int startFPS, int duration, int inscrement)
        {
            // Rebuilds the list from scratch. Each frame with an existing PNG reuses it; the
            // others get the default image and IsDefault = true.
            m_logger.Log(LogType.Info, $"clip {this.clipContent.ID} thumb init start.");

            IsInitComplete = false;

            //构造缩略图数据
            bool isEnterWrite = EnterWriteLock();
            try
            {
                imageCache.Clear();
            }
            finally
            {
                ExitWrite(isEnterWrite);
            }

            // With startFPS 50, duration 1400 and step 200, i runs 0 to 1200, giving 7 entries at
            // frames 50, 250, … 1250.
            for (int i = 0; i < duration; i += inscrement)
            {
                int fps = i + startFPS; //图片起始位置
                string thumbFile = Path.Combine(outputDir, $"{fps}.png");
                bool isDefault = false;
                if (!File.Exists(thumbFile))
                {
                    thumbFile = defaultThumbImage;
                    isDefault = true;
                }

                var thumb = new ThumbImage()
                {
                    FPS = fps,
                    ThumbFile = thumbFile,
                    IsDefault = isDefault,
                    IsArea = false
                };

                // The lock is taken per add so readers can get in between additions.
                bool isEnterAddWrite = EnterWriteLock();
                try
                {
                    imageCache.Add(thumb);
                }
                finally
                {
                    ExitWrite(isEnterAddWrite);
                }
            }

            // The whole list is sorted by frame, ascending or descending by isReverse.
            isEnterWrite = EnterWriteLock();
            try
            {
                IComparer<ThumbImage> thumbCompare = null;
                if (isReverse)
                {
                    thumbCompare = new ThumbComparer();
                }
                else
                {
                    thumbCompare = new ThumbImageComparer();
                }
                imageCache.Sort(thumbCompare);
            }
            finally
            {
                ExitWrite(isEnterWrite);
            }

            // IsInitComplete is true only when at least one entry was built.
            int count = 0;
            bool isEnterRead = EnterReadLock();
            try
            {
                count = imageCache.Count;
            }
            finally
            {
                ExitRead(isEnterRead);
            }

            //是否完成生成
            IsInitComplete = count > 0;
        }
        #endregion

        #region 对外接口
        /// <summary>
        /// 获取缩略图文件
        /// </summary>
        public void GetImage(int startTick, int duration, double width, double speed, bool reverse)
        {
            // Works out how many thumbnails fit in the given pixel width and stores the frame
            // range and step for the next init, scaled by speed. The worked example is at 716.
            m_logger.Log(LogType.Info, $"clip {this.clipContent.ID} get thumb {startTick} {duration} {width} init data start.");

            //根据宽度计算缩略图数量
            double imgWidth = ImageSourceHelper.THUM_IMAGE_WIDTH; //图片宽度
            // One more slot than fits exactly. If THUM_IMAGE_WIDTH is 100 and width is 600, count
            // is 7; with duration 700 the step is 100, and at speed 2 that becomes startFPS = 2 ×
            // startTick, duration 1400 and step 200.
            double count = (width / imgWidth) + 1;
            double scaledStartFPS = startTick * speed;

            //每帧间隔时间   
            int inscrement = (int)(duration / count);
            if (inscrement <= 0)
            {
                inscrement = 1;
            }

            // A non-positive duration is replaced by step + 1, so a zero duration yields step 1
            // and duration 2 before scaling.
            if (duration <= 0)
            {
                duration = inscrement + 1;
            }
            double scaledDuration = duration * speed;

            isReverse = reverse;

            //出中间位置的不同缩略图.
            this.startFPS = (int)(scaledStartFPS);//起始帧
            this.duration = (int)(scaledDuration);
            this.inscrement = (int)(inscrement * speed);

            m_logger.Log(LogType.Info, $"clip {this.clipContent.ID} get thumb {startFPS} {this.duration} {this.inscrement} init data complete.");

            //取消线程
            Cancel();

            IsInitComplete = false;
            IsInitThumbImage = false;
            IsRun = false;
            IsComplete = false;
        }

        /// <summary>
        /// Cancel runs first because it still needs the lock to clear the list.
        /// </summary>
        public void Dispose()
        {
            Cancel();
            readerWriterLock?.Dispose();
        }
        #endregion
    }

    /// <summary>
    /// One slot on the strip: the frame it shows, the picture file, and whether that file is still
    /// the placeholder.
    /// </summary>
    public class ThumbImage
    {
        public int FPS { get; set; }
        public string ThumbFile { get; set; }
        public bool IsDefault { get; set; }
        public bool IsArea { get; set; }
    }

    //缩略图排序算法 被调用次数很多.暂时用手工核对. 当前自动排序 时间过长
    public class ThumbImageComparer : System.Collections.Generic.IComparer<ThumbImage>
    {
        /// <summary>
        /// Orders by FPS ascending; a negative result puts x first.
        /// </summary>
        public int Compare(ThumbImage x, ThumbImage y)
        {
            return x.FPS - y.FPS;
        }
    }

    public class ThumbComparer : System.Collections.Generic.IComparer<ThumbImage>
    {
        /// <summary>
        /// Orders by FPS descending, for reversed clips.
        /// </summary>
        public int Compare(ThumbImage x, ThumbImage y)
        {
            return y.FPS - x.FPS;
        }
    }
}

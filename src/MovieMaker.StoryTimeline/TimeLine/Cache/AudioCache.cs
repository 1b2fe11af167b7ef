/*
 * Produces waveform images for audio clips on the timeline through one shared instance.
 * GetAudioImage adds or updates an AudioData entry in a list guarded by a reader/writer lock, and
 * a loop started by the constructor polls that list every 200 ms. For the first entry that still
 * has no image, has a clip ID, has an existing resource file and fewer than 3 failed attempts, the
 * loop gets a text file of sample heights from the audio server over IPC, draws it into a PNG and
 * passes the PNG path to the entry's callback. Copy, Remove and Clear edit the same list, and
 * Dispose cancels the loop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Drawing;
using System.Diagnostics;

using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Communication.ITF;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;

using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Pen = System.Drawing.Pen;
using Color = System.Drawing.Color;

namespace MovieMaker.StoryTimeline.TimeLine.Cache
{
    public class AudioCache : IDisposable
    {

        /// <summary>
        /// Guards first creation in Instance; because null is checked again inside the lock, two
        /// threads racing on first access still create one cache.
        /// </summary>
        private static object lockObj = new object();
        private static AudioCache instance = null;

        private string audioImageCacheDir;//波形图片缓存路径
        private string audioCacheDir;//波形数据缓存路径

        /// <summary>
        /// 波形数据缓存对象
        /// </summary>
        private List<AudioData> audioFileCache;
        /// <summary>
        /// Timeout in milliseconds for every lock request; ReaderWriterLock throws
        /// ApplicationException when a lock is not granted within it.
        /// </summary>
        private int rwTimeout = 200;
        private ReaderWriterLock rwLock;
        private Task audioTask;
        private System.Threading.CancellationTokenSource tokenSource;

        private ILog m_logger;
        private IPCContainer m_ipcContainer;

        public static AudioCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new AudioCache();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// Init runs before the polling task starts so both cache directories exist before the loop
        /// reads them; the logger and IPC container come from the service lookup on
        /// Application.Current, which must be set.
        /// </summary>
        private AudioCache()
        {
            rwLock = new ReaderWriterLock();
            audioFileCache = new List<AudioData>();
            audioCacheDir = PathUtils.AudioCachePath;
            audioImageCacheDir = PathUtils.AudioImageCachePath;
            m_logger = Application.Current.GetService<ILog>();
            m_ipcContainer = Application.Current.GetService<IPCContainer>();
            Init();
            tokenSource = new CancellationTokenSource();
            audioTask = Task.Factory.StartNew(StartDrawImage);
        }

        /// <summary>
        ///  初始化存储波形图片和数据文件夹
        /// </summary>
        private void Init()
        {
            // GetAudioImage also calls this before each request, so a cache directory removed
            // while the app runs is created again.
            if (!Directory.Exists(audioCacheDir))
            {
                Directory.CreateDirectory(audioCacheDir);
            }
            if (!Directory.Exists(audioImageCacheDir))
            {
                Directory.CreateDirectory(audioImageCacheDir);
            }
        }

        #region AudioCache lock
        private void AcquireWriterLock(int timeout)
        {
            rwLock.AcquireWriterLock(timeout);
        }

        /// <summary>
        /// Releasing only when this thread holds the lock makes a second release do nothing instead
        /// of throwing.
        /// </summary>
        private void ReleaseWriterLock()
        {
            if (rwLock.IsWriterLockHeld)
            {
                rwLock.ReleaseWriterLock();
            }
        }

        private void AcquireReaderLock(int timeout)
        {
            rwLock.AcquireReaderLock(timeout);
        }

        private void ReleaseReaderLock()
        {
            if (rwLock.IsReaderLockHeld)
            {
                rwLock.ReleaseReaderLock();
            }
        }
        #endregion

        /// <summary>
        /// 开启一个线程，负责波形数据文本和缓存文件的生成
        /// </summary>
        private async void StartDrawImage()
        {
            // Each pass handles at most one entry and then waits 200 ms; the loop ends once
            // Dispose cancels or nulls the token source.
            while (tokenSource != null && !tokenSource.IsCancellationRequested)
            {
                try
                {
                    //读取缓存，取到未处理的文件
                    AcquireReaderLock(rwTimeout);
                    // An empty ImageFile means not yet drawn, a ClipID means GetAudioImage has
                    // bound the entry to a clip, and Num below 3 stops retrying after three failed
                    // passes until GetAudioImage resets Num.
                    AudioData audioData = audioFileCache.FirstOrDefault(t => string.IsNullOrEmpty(t.ImageFile) && !string.IsNullOrEmpty(t.ClipID) && File.Exists(t.ResourceFile) && t.Num < 3);
                    ReleaseReaderLock();

                    if (audioData != null)
                    {
                        // Entries made by Copy carry SrcDataID; the source ID's data file is
                        // copied again under the new DataID on each pass, overwriting any existing
                        // copy.
                        if (!string.IsNullOrEmpty(audioData.SrcDataID))
                        {
                            string srcValue = Path.Combine(audioCacheDir, audioData.SrcDataID + ".txt");
                            string descValue = Path.Combine(audioCacheDir, audioData.DataID + ".txt");
                            if (File.Exists(srcValue) && !srcValue.Equals(descValue))
                            {
                                File.Copy(srcValue, descValue, true);
                            }
                        }
                        //获取数据
                        if (string.IsNullOrEmpty(audioData.AudioFile) || !File.Exists(audioData.AudioFile))
                        {
                            if (File.Exists(audioData.ResourceFile))
                            {
                                // Wave data is fetched only when no data file is recorded or the
                                // recorded one is gone; the path is stored even on failure, and a
                                // missing file counts one failed attempt.
                                string audioFile = GetAduioFile(audioData.ResourceFile, audioData.DataID);
                                AcquireWriterLock(rwTimeout);
                                audioData.AudioFile = audioFile;
                                if (!File.Exists(audioFile))
                                {
                                    audioData.Num++;
                                }
                                ReleaseWriterLock();
                            }

                        }
                        //生成波形图
                        if (!string.IsNullOrEmpty(audioData.AudioFile) && !string.IsNullOrEmpty(audioData.ClipID))
                        {
                            string inputFile = audioData.AudioFile;
                            string outFile = Path.Combine(audioImageCacheDir, audioData.ClipID + ".png");
                            // The WPF brush becomes a colour string so DrawMusicPic can build a
                            // GDI+ pen from it with ColorTranslator.FromHtml.
                            BrushConverter converter = new BrushConverter();
                            string lineColor = converter.ConvertToString(audioData.LineBrush);
                            try
                            {
                                DrawMusicPic(inputFile, outFile, audioData.Start, audioData.End, lineColor);
                            }
                            catch (Exception ex)
                            {
                                m_logger.Log(LogType.Error, $"draw {outFile} audio image fail.", ex);
                            }
                            // Success means the PNG exists on disk, so an older PNG with the same
                            // clip ID also counts; a failed draw while the data file exists counts
                            // one failed attempt.
                            if (File.Exists(outFile))
                            {
                                AcquireWriterLock(rwTimeout);
                                audioData.ImageFile = outFile;
                                ReleaseWriterLock();
                            }
                            else if (File.Exists(inputFile))
                            {
                                AcquireWriterLock(rwTimeout);
                                audioData.Num++;
                                ReleaseWriterLock();
                            }
                        }
                        // Once ImageFile is set the entry no longer matches the selection, so each
                        // drawn image calls back once.
                        if(File.Exists(audioData.ImageFile))
                        {
                            audioData.AudioAction.Invoke(audioData.ImageFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Error, "audio image task exception.", ex);
                }
                try
                {
                    // Cancellation makes Task.Delay throw, and the empty catch lets the loop reach
                    // its condition and exit.
                    await Task.Delay(200, tokenSource.Token);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Returns the data file path built from dataID whether or not the server succeeded, so
        /// callers check the file. The server is skipped only when some entry already records this
        /// path and the file exists; otherwise the audio port is started, a GetPCM command naming
        /// the resource and output file is sent with a 60000 ms timeout, and the port is stopped in
        /// finally.
        /// </summary>
        private string GetAduioFile(string inputFile, string dataID)
        {
            string audioFile = Path.Combine(audioCacheDir, dataID + ".txt");
            AcquireReaderLock(rwTimeout);
            AudioData cached = audioFileCache.FirstOrDefault(t => t.AudioFile == audioFile);
            ReleaseReaderLock();
            if (cached == null || !File.Exists(audioFile))
            {
                bool result = false;
                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    if (!m_ipcContainer.Start(EPort.Audio))
                    {
                        throw new InvalidOperationException("Open Audio Server error.");
                    }
                    // Restarting here makes the logged time cover only the GetPCM round trip, not
                    // the server start.
                    sw.Restart();
                    Property property = new Property()
                    {
                        FileName = inputFile,
                        OutFile = audioFile
                    };
                    CommandModel command = m_ipcContainer.BuildCommand(MovieCommand.GetPCM, property, true);
                    result = m_ipcContainer.Send(EPort.Audio, command, 60000).ToBoolean();
                    sw.Stop();
                    m_logger.Log(LogType.Info, $"get audio data:{command},return:{result},time:{sw.ElapsedMilliseconds}");
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Error, "get music oscillogram exception.", ex);
                }
                finally
                {
                    m_ipcContainer.Stop(EPort.Audio);
                }
                m_logger.Log(LogType.Info, $"get audio data {(result ? "success" : "fail")}.");
            }
            return audioFile;
        }

        /// <summary>
        /// 生成波形图片
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outFile"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="lineColor"></param>
        private void DrawMusicPic(string inputFile, string outFile, int start, int end, string lineColor)
        {
            // The data file holds one integer height per line; start and end are line indexes, end
            // exclusive, clamped to the file, and nothing is drawn when the file is missing or
            // empty or the range is empty.
            if (!File.Exists(inputFile))
            {
                return;
            }
            string[] strList = File.ReadAllLines(inputFile);
            if (strList == null || strList.Length == 0)
            {
                return;
            }
            if (start < 0)
            {
                start = 0;
            }
            if (end > strList.Length)
                end = strList.Length;

            int length = end - start;
            if (length <= 0)
            {
                return;
            }
            // Width is capped at 10000 pixels: for 25000 samples scale is 10000 / 25000 = 0.4 and
            // sample i lands at x = (i - start) * 0.4; for 500 samples width becomes 500 and scale
            // stays 1.
            float width = 10000;
            float scale = 1f;

            if (length > width)
            {
                scale = width / length;
            }
            else
            {
                width = length;
            }
            int maxHeight = int.MinValue;
            List<PointF> myPoints = new List<PointF>();
            int height = 0;
            for (int i = start; i < end; i++)
            {
                try
                {
                    // Each sample adds a baseline point and a point at its height, so the polyline
                    // rises to each height and drops back to the baseline at the next sample; a
                    // line that does not parse is skipped.
                    height = int.Parse(strList[i]);
                    float x = (i - start) * scale;
                    myPoints.Add(new PointF(x, 0));
                    myPoints.Add(new PointF(x, height));
                    maxHeight = height > maxHeight ? height : maxHeight;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"索引{i}   {end}   {strList.Length}");
                }
            }
            // Ten pixels of headroom: a tallest sample of 90 gives a 100 pixel high bitmap.
            maxHeight += 10;
            using (Pen myPen = new Pen(System.Drawing.ColorTranslator.FromHtml(lineColor), 1))
            using (Bitmap outputImage = new Bitmap((int)width, maxHeight))
            {
                using (Graphics g = Graphics.FromImage(outputImage))
                {
                    g.Clear(Color.Transparent);
                    g.DrawLines(myPen, myPoints.ToArray());
                    g.Save();

                    // GDI+ y grows downward, so the bars hang from the top; Rotate180FlipX amounts
                    // to a vertical flip that stands them on the bottom edge.
                    outputImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                    lock (outFile)
                    {
                        try
                        {
                            outputImage.Save(outFile);
                            return;
                        }
                        catch (Exception ex)
                        {
                            m_logger.Log(LogType.Error, $"save {outFile} audio image fail.", ex);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The list update runs on a pool task so the caller never waits for the writer lock, and
        /// it returns before the entry is stored. A match needs this DataID and either no clip yet
        /// or the same clip, which lets an entry made by Copy be claimed. A changed range clears
        /// ImageFile so the loop redraws, and Num is reset for three fresh attempts; with an
        /// unchanged range and an existing image the new callback is stored but the loop does not
        /// select the entry.
        /// </summary>
        public void GetAudioImage(string clipID, string dataID, string inputFile, int start, int end, Brush lineBrush, Action<string> imageAction)
        {
            Init();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    AcquireWriterLock(rwTimeout);
                    var audioData = audioFileCache.FirstOrDefault(t => t.DataID == dataID && (string.IsNullOrEmpty(t.ClipID) || t.ClipID == clipID));
                    if (audioData == null)
                    {
                        audioData = new AudioData();
                        audioData.DataID = dataID;
                        audioData.ResourceFile = inputFile;
                        audioData.Start = start;
                        audioData.End = end;
                        audioFileCache.Add(audioData);
                    }
                    else
                    {
                        if (audioData.Start != start || audioData.End != end)
                        {
                            audioData.ImageFile = string.Empty;
                        }
                        audioData.Start = start;
                        audioData.End = end;
                        audioData.Num = 0;
                    }
                    audioData.LineBrush = lineBrush;
                    audioData.AudioAction = imageAction;
                    audioData.ClipID = clipID;
                }
                finally
                {
                    ReleaseWriterLock();
                }
            });
        }


        /// <summary>
        /// A failed file copy returns before the list changes. The clone of the first entry with
        /// dataID has no ClipID, image or callback, so the loop ignores it until GetAudioImage
        /// gives it a clip; with no such entry only the file is copied.
        /// </summary>
        public void Copy(string dataID, string descDataID)
        {
            string srcValue = Path.Combine(audioCacheDir, dataID + ".txt");
            string descValue = Path.Combine(audioCacheDir, descDataID + ".txt");
            if (File.Exists(srcValue) && !srcValue.Equals(descValue))
            {
                try
                {
                    File.Copy(srcValue, descValue, true);
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Warning, "copy audio wave data file fail.", ex);
                    return;
                }
            }
            AcquireWriterLock(rwTimeout);
            var source = audioFileCache.FirstOrDefault(t => t.DataID == dataID);
            if (source != null)
            {
                AudioData desc = source.Clone() as AudioData;
                desc.SrcDataID = dataID;
                desc.DataID = descDataID;
                desc.AudioFile = descValue;
                audioFileCache.Add(desc);
            }
            ReleaseWriterLock();
        }

        /// <summary>
        /// Files already written for the clip stay on disk.
        /// </summary>
        public void Remove(string clipID)
        {
            AcquireWriterLock(rwTimeout);
            audioFileCache.RemoveAll(t => t.ClipID == clipID);
            ReleaseWriterLock();
        }
        public void Clear()
        {
            AcquireWriterLock(rwTimeout);
            audioFileCache.Clear();
            ReleaseWriterLock();
        }

        public void Dispose()
        {
            tokenSource.Cancel();
            tokenSource = null;
            this.Clear();
        }
    }

    /// <summary>
    /// One waveform request: the source and range to draw, the paths of its data and image files,
    /// and its failed attempt count Num.
    /// </summary>
    public class AudioData : ICloneable
    {
        /// <summary>
        /// 片段ID
        /// </summary>
        public string ClipID { get; set; }

        /// <summary>
        /// 复制来自的缓存ID
        /// </summary>
        public string SrcDataID { get; set; }
        /// <summary>
        /// 当前缓存ID
        /// </summary>
        public string DataID { get; set; }
        /// <summary>
        /// 波形线条画刷
        /// </summary>
        public Brush LineBrush { get; set; }

        /// <summary>
        /// 波形图生成后执行的操作
        /// </summary>
        public Action<string> AudioAction { get; set; }
        /// <summary>
        /// 资源文件路径
        /// </summary>
        public string ResourceFile { get; set; }
        /// <summary>
        /// 波形数据文件路径
        /// </summary>
        public string AudioFile { get; set; }
        /// <summary>
        /// 波形图片路径
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// Line indexes into the wave data file, End exclusive; DrawMusicPic clamps them.
        /// </summary>
        public int Start { get; set; }
        public int End { get; set; }
        public double Scale { get; set; }
        /// <summary>
        /// 波形请求的次数
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// Copies paths, range and Scale and resets Num; IDs, clip, brush, callback and image are
        /// left for the caller, as Copy does.
        /// </summary>
        public object Clone()
        {
            AudioData desc = new AudioData
            {
                AudioFile = this.AudioFile,
                ResourceFile = this.ResourceFile,
                Start = Start,
                End = End,
                Scale = Scale,
                Num = 0
            };
            return desc;
        }

    }
}

/*
 * Keeps one ThumbImageCache per clip ID, creating it on first request, replacing it when the same
 * clip arrives with a different init callback, and disposing it on removal. The two dictionaries
 * are changed together under one lock, while the cache's own calls run after the lock is released.
 * Clips without an ID are ignored by both methods.
 */
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MovieMaker.StoryTimeline.TimeLine.Cache
{
    /// <summary>
    /// 主轨素材的背景缩略图: 每个Clip一个ThumbImageCache
    /// </summary>
    public class BackgroundImageTask
    {
        private readonly object lockObj = new object();
        /// <summary>
        /// caches and initActions always hold the same keys: both are written at creation and
        /// removed together in Remove.
        /// </summary>
        private readonly Dictionary<string, ThumbImageCache> caches = new Dictionary<string, ThumbImageCache>();
        private readonly Dictionary<string, Action<List<ThumbImage>>> initActions = new Dictionary<string, Action<List<ThumbImage>>>();

        /// <summary>
        /// 按当前显示区域生成缩略图, 完成后通过 initAction / imageAction 通知界面
        /// </summary>
        public void GenerateBackgroundImage(AddClipContent clipContent, Action<List<ThumbImage>> initAction, Action<List<ThumbImage>> imageAction, int startTick, int duration, double width, double speed, bool reverse)
        {
            ThumbImageCache cache;
            // Checked before locking because a null key would throw in both dictionaries.
            if (clipContent.ID == null)
            {
                //没有ID的空位没有缩略图
                return;
            }
            lock (lockObj)
            {
                caches.TryGetValue(clipContent.ID, out cache);
                // The indexer can't miss because the maps share keys; delegate Equals compares
                // method and target, so a lambda from another control counts as new.
                if (cache != null && !initActions[clipContent.ID].Equals(initAction))
                {
                    //同一Clip换了新的界面元素
                    cache.Dispose();
                    cache = null;
                }
                if (cache == null)
                {
                    cache = new ThumbImageCache(clipContent, initAction, imageAction, Application.Current.GetService<ILog>());
                    caches[clipContent.ID] = cache;
                    initActions[clipContent.ID] = initAction;
                }
            }

            // These four calls run in this order on every request, whether the cache was reused or
            // just created.
            cache.GetImage(startTick, duration, width, speed, reverse);
            cache.InitThumbCache();
            cache.InitThumbImage();
            cache.Restart();
        }

        /// <summary>
        /// 移除Clip的缩略图缓存
        /// </summary>
        public void Remove(AddClipContent clipContent)
        {
            ThumbImageCache cache;
            lock (lockObj)
            {
                if (clipContent.ID == null || !caches.TryGetValue(clipContent.ID, out cache))
                {
                    return;
                }
                caches.Remove(clipContent.ID);
                initActions.Remove(clipContent.ID);
            }
            // Dispose runs outside the lock, after the entry is unreachable from both maps.
            cache.Dispose();
        }
    }
}

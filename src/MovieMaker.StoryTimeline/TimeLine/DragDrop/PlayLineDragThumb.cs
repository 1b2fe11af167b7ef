/*
 * Lets the user drag the timeline's play line. The start handler records the player's status and
 * starts a drag preview when it is stopped; each delta moves the play item and measures its tick
 * again; completion calls Play when the status at start was Stop, and otherwise refreshes the
 * preview edit.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.StoryTimeline.TimeLine.DragDrop
{
	/// <summary>
	/// 拖动时间线上的播放线功能
	/// </summary>
	public class PlayLineDragThumb : Thumb
	{
		private ILog            m_logger;
		private EnumType.PlayStatus _playStatus;

		public PlayLineDragThumb()
		{
			m_logger = Application.Current.GetService<ILog>();
			this.DragStarted += PlayLineDragThumb_DragStarted;
			this.DragDelta += DragThumb_DragDelta;
			this.DragCompleted += PlayLineDragThumb_DragCompleted;
		}

		private void BeginDrag()
		{
			_playStatus = ApiClient.GetPlayStatus();

			if (_playStatus == EnumType.PlayStatus.Stop)
			{
				ApiClient.DragStartMainPreview();
			}
		}

		private void EndDrag(TimeLinePanel timeLinePanel)
		{
			if (_playStatus == EnumType.PlayStatus.Stop)
			{
				ApiClient.Play();
			}
			else
			{
				if (startTime >= 0)
				{
					timeLinePanel?.UpdatePreviewEdit(null);
				}
			}
		}

		/// <summary>
		/// Last value returned by Move during this drag; it stays -1 when no delta arrived, which
		/// EndDrag uses to skip the preview refresh.
		/// </summary>
		double startTime = -1.0;

		void PlayLineDragThumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			startTime = -1.0;
			BeginDrag();
			var playItem = DataContext as TimeLinePlayItem;
			var tick = VisualTreeHelper.GetParent(playItem);
		}

		private void PlayLineDragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			TimeLinePanel timeLinePanel = null;
			if (DataContext is TimeLinePlayItem playItem)
			{
				m_logger.Log(LogType.Info, $"play line status:{playItem.IsPause},current quick:{playItem.IsSplit}");
				var tick = VisualTreeHelper.GetParent(playItem);
				timeLinePanel = (tick as TimeLineTick)?.TimeLinePanel;
			}

			EndDrag(timeLinePanel);
		}

		void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			var playItem = DataContext as TimeLinePlayItem;
			var tick = VisualTreeHelper.GetParent(playItem) as TimeLineTick;
			if (tick != null)
			{
				double min = 0;
				double delta = e.HorizontalChange;
				// The new left is the current left (NaN as 0) plus the change, never below 0: left
				// 15 with a change of -40 gives 0.
				var    val   = (double.IsNaN(playItem.Left) ? 0 : playItem.Left) + delta;
				val = Math.Max(val, min);
				startTime = playItem.Move(val, true);
				tick.InvalidateMeasure();
			}
			e.Handled = true;
		}
	}
}

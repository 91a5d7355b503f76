/*
 * Tracks a zoomable, scrollable view window on an X axis and a Y axis. Zoom2DControl pairs two
 * ZoomControl axes. Before every zoom change it pushes copies of both axes onto matching stacks,
 * so ZoomBack can restore the previous window. ZoomControl keeps the visible StartRange..EndRange
 * inside the fixed TotalStartRange..TotalEndRange. It halves or doubles the visible span and
 * shifts it by ScrollAmount, clamped to the total bounds. Copies of either class come from
 * Utilities.DeepClone.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace System
{
    [Serializable]
    public class Zoom2DControl
    {
        public ZoomControl XZoom;
        public ZoomControl YZoom;

        /// <summary>
        /// Both stacks are pushed and popped together, so entries at the same depth describe one
        /// earlier 2D view.
        /// </summary>
        Stack<ZoomControl> XZoomStack;
        Stack<ZoomControl> YZoomStack;

        public Zoom2DControl()
        {
            XZoom = new ZoomControl(0, 1, false);
            YZoom = new ZoomControl(0, 1, true);
            XZoomStack = new Stack<ZoomControl>();
            YZoomStack = new Stack<ZoomControl>();
        }

        public void SetDisplayedRange()
        {
            XZoom.SetDisplayedRange();
            YZoom.SetDisplayedRange();
        }

        public Zoom2DControl GetCopy()
        {
            return Utilities.DeepClone(this);
        }

        /// <summary>
        /// Runs before the axes change, so the saved entry is the view as it was. The clear comes
        /// before the push, so the full view becomes the bottom entry.
        /// </summary>
        void PushZoomOntoStack()
        {
            // Limit the number of zooms we save: the full view starts the stack afresh
            if (AreWeZoomedAllTheWayOut())
            {
                XZoomStack.Clear();
                YZoomStack.Clear();
            }

            XZoomStack.Push(XZoom.GetCopy());
            YZoomStack.Push(YZoom.GetCopy());
        }

        /// <summary>
        /// Exact double comparison: any drift from the total bounds, however small, counts as
        /// zoomed in.
        /// </summary>
        public bool AreWeZoomedAllTheWayOut()
        {
            if (XZoom.StartRange != XZoom.TotalStartRange)
                return false;
            if (XZoom.EndRange != XZoom.TotalEndRange)
                return false;
            if (YZoom.StartRange != YZoom.TotalStartRange)
                return false;
            if (YZoom.EndRange != YZoom.TotalEndRange)
                return false;
            return true;
        }

        /// <summary>
        /// With empty stacks the view is left unchanged. Popping replaces the XZoom and YZoom
        /// objects, so references taken to the old ones no longer follow this control.
        /// </summary>
        void PopZoomFromStack()
        {
            if (XZoomStack.Count > 0)
                XZoom = XZoomStack.Pop();
            if (YZoomStack.Count > 0)
                YZoom = YZoomStack.Pop();
        }

        public void ZoomXIn()
        {
            PushZoomOntoStack();
            XZoom.IncreaseZoom();
        }
        public void ZoomXOut()
        {
            PushZoomOntoStack();
            XZoom.DecreaseZoom();
        }
        public void ZoomYIn()
        {
            PushZoomOntoStack();
            YZoom.IncreaseZoom();
        }
        public void ZoomYOut()
        {
            PushZoomOntoStack();
            YZoom.DecreaseZoom();
        }
        public void ZoomXandYIn()
        {
            PushZoomOntoStack();
            XZoom.IncreaseZoom();
            YZoom.IncreaseZoom();
        }
        public void ZoomXandYOut()
        {
            PushZoomOntoStack();
            XZoom.DecreaseZoom();
            YZoom.DecreaseZoom();
        }
        /// <summary>
        /// Only the four bounds change; nothing clamps them to the totals. DisplayedRange and
        /// ScrollAmount keep their old values until SetDisplayedRange recomputes them.
        /// </summary>
        public void SetNew2DZoom(int XStart, int XEnd, int YStart, int YEnd)
        {
            PushZoomOntoStack();
            XZoom.StartRange = XStart;
            XZoom.EndRange = XEnd;
            YZoom.StartRange = YStart;
            YZoom.EndRange = YEnd;
        }
        public void ZoomBack()
        {
            PopZoomFromStack();
        }
    }

    [Serializable]
    public class ZoomControl
    {
        public const int ZOOM_FACTOR = 2;

        public int MaxZoom = 5;
        public int MinZoom = 1;
        public int ZoomLevel = 1;
        public int ZoomFlatLevel = 1;

        public double StartRange;
        public double EndRange;

        public double TotalStartRange;
        public double TotalEndRange = 1;
        public double TotalRange = 1;

        public double DisplayedRange;
        public double ScrollAmount;
        public bool ScrollIsReversed;

        public ZoomControl()
        {
            this.ZoomFlatLevel = 1;
            this.ZoomLevel = 1;
            StartRange = 0;
            EndRange = 0;
            DisplayedRange = 0;
            ScrollAmount = 0;
            TotalStartRange = 0;
            TotalEndRange = 1;
            MaxZoom = 5;
            MinZoom = 1;
            TotalRange = 1;
        }

        public ZoomControl(double NewStartRange, double NewEndRange, bool IsReversed)
        {
            // A zero-width span is widened to two units around the value, e.g. 5,5 becomes 4..6,
            // so later divisions by the span are not by zero.
            if (NewStartRange == NewEndRange)
            {
                NewEndRange = NewStartRange + 1;
                NewStartRange--;
            }
            this.ZoomFlatLevel = 1;
            this.ZoomLevel = 1;

            TotalStartRange = NewStartRange;
            TotalEndRange = NewEndRange;
            TotalRange = Math.Abs(TotalEndRange - TotalStartRange);
            StartRange = NewStartRange;
            EndRange = NewEndRange;
            DisplayedRange = EndRange - StartRange;
            // At construction the view equals the full span, so this is 1.
            ScrollAmount = (EndRange - StartRange) / DisplayedRange;
            ScrollIsReversed = IsReversed;

            MaxZoom = 10;
            MinZoom = 1;
        }

        public ZoomControl GetCopy()
        {
            return Utilities.DeepClone(this);
        }
        public void SetDisplayedRange()
        {
            DisplayedRange = Math.Abs(EndRange - StartRange);
            // ScrollAmount grows as the view narrows. Example: TotalRange 100 and a span of 25
            // give a scroll step of 4.
            ScrollAmount = TotalRange / DisplayedRange;
        }
        /// <summary>
        /// Halves the span around its center. Example: 0..8 has center 4 and becomes 2..6 with
        /// DisplayedRange 4.
        /// </summary>
        public void IncreaseZoom()
        {
            double displayedrange = EndRange - StartRange;
            double center_point = StartRange + (displayedrange / 2);
            // Spans of 0.01 or less are left as they are, which stops repeated halving.
            if (!(displayedrange > 0.01)) return;  //Don't want DisplayedRange to ever reach 0.
            DisplayedRange = displayedrange / 2;
            EndRange = center_point + (DisplayedRange / 2);
            StartRange = center_point - (DisplayedRange / 2);
            ScrollAmount = TotalRange / DisplayedRange;
        }
        /// <summary>
        /// Doubles the span while keeping StartRange, capped at TotalRange. If the result passes
        /// TotalEndRange, the window is shifted left. Example: total 0..10 and view 6..9 gives a
        /// span of 6, an end of 12 clamped to 10, and a start of 4.
        /// </summary>
        public void DecreaseZoom()
        {
            double displayedrange = EndRange - StartRange;
            DisplayedRange = displayedrange * 2;
            if (DisplayedRange > TotalRange) DisplayedRange = TotalRange;	//Hey, Don't ever display MORE than we have!!!
            EndRange = StartRange + DisplayedRange;
            if (EndRange > TotalEndRange)
            {
                EndRange = TotalEndRange;
                StartRange = EndRange - DisplayedRange;
            }
            DisplayedRange = EndRange - StartRange;
            ScrollAmount = TotalRange / DisplayedRange;
        }

        /// <summary>
        /// Keeps the current width. A start that would push the end past TotalEndRange is pinned so
        /// the window ends at TotalEndRange.
        /// </summary>
        public void SetStartRange(double NewStartRange)
        {
            StartRange = NewStartRange;
            EndRange = StartRange + DisplayedRange;
            if (EndRange > TotalEndRange)
            {
                EndRange = TotalEndRange;
                StartRange = TotalEndRange - DisplayedRange;
            }
        }

        /// <summary>
        /// Moves both ends by ScrollAmount, or pins the window to TotalEndRange if a full step
        /// would overrun. Example: total end 10, view 5..8 and step 4 gives 6..10.
        /// </summary>
        public void ScrollRight()
        {
            if ((EndRange + ScrollAmount) > TotalEndRange)
            {
                EndRange = TotalEndRange;
                StartRange = EndRange - DisplayedRange;
            }
            else
            {
                StartRange += ScrollAmount;
                EndRange += ScrollAmount;
            }
        }
        /// <summary>
        /// The start is clamped to TotalStartRange first and the end is then placed one
        /// DisplayedRange after it, so the width is preserved.
        /// </summary>
        public void ScrollLeft()
        {
            StartRange -= ScrollAmount;
            if (StartRange < TotalStartRange) StartRange = TotalStartRange;
            EndRange = StartRange + DisplayedRange;
        }
    }
}

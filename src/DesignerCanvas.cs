/*
 * A canvas that holds designer items and path controls and lets the user select and drag them. On
 * mouse down, a hit test looks for a visual named "title" and selects the canvas child that
 * contains it; otherwise it selects a PathControl found through a hit visual's DataContext. A
 * single left click on a selected UserControl starts a drag that captures the mouse. Mouse moves
 * then reposition the element inside the canvas, keeping it DragMargin away from the edges, and
 * mouse up ends the drag. Changes to Selection and MinSize are announced through PropertyChanged
 * so bindings can follow them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace RobotStudio.UI.SmartComponents
{
    class DesignerCanvas : Canvas, INotifyPropertyChanged
    {
        private double margin = 10;
        private FrameworkElement dragElem;
        private FrameworkElement selectedElem;
        private Point dragStart;

        /// <summary>
        /// This is the far right and bottom edges reached by Control children, measured from the
        /// canvas origin; other children are ignored and an empty canvas gives 0 by 0. A child with
        /// no Left or Top set yields NaN, and the NaN comparison leaves the size unchanged.
        /// </summary>
        public Size MinSize {
            get {
                Size s = new Size(0, 0);

                foreach (UIElement elem in Children) {
                    Control ctrl = elem as Control;
                    if (ctrl != null) {
                        double edge = GetLeft(elem) + ctrl.ActualWidth;
                        if (edge > s.Width) {
                            s.Width = edge;
                        }
                        edge = GetTop(elem) + ctrl.ActualHeight;
                        if (edge > s.Height) {
                            s.Height = edge;
                        }
                    }
                }

                return s;
            }
        }

        public double DragMargin {
            get { return margin; }
            set { margin = value; }
        }

        public FrameworkElement Selection {
            get { return selectedElem; }
            // The notification is raised on every assignment, even when the same element is
            // assigned again.
            set { selectedElem = value; OnPropertyChanged("Selection"); }
        }

        public void SetZ(FrameworkElement elem, int z) {
            Panel.SetZIndex(elem, z);
        }

        public static Rect GetActualRect(FrameworkElement elem) {
            double l = Canvas.GetLeft(elem);
            double t = Canvas.GetTop(elem);
            Size s = elem.RenderSize;
            return new Rect(l, t, s.Width, s.Height);
        }

        public static DesignerCanvas GetDesignerCanvas(DependencyObject element) {
            while (element != null && !(element is DesignerCanvas))
                element = VisualTreeHelper.GetParent(element);

            return element as DesignerCanvas;
        }

        /// <summary>
        /// Walks up the visual tree and returns the element whose visual parent is a
        /// DesignerCanvas, which is the canvas's direct child containing the start element. Returns
        /// null for null input or when no canvas is found.
        /// </summary>
        public static FrameworkElement GetDesignerItem(DependencyObject element) {
            DependencyObject parent;
            while (element != null) {
                parent = VisualTreeHelper.GetParent(element);
                if (parent is DesignerCanvas)
                    return element as FrameworkElement;
                element = parent;
            }
            return null;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown(e);

            Point p = e.GetPosition(this);

            // A hit on a title takes precedence over a path, and a click on empty space sets
            // Selection to null.
            Selection = FindDesignerItem(p, "title") ?? FindPathControl(p);
            if (Selection is System.Windows.Controls.UserControl && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1) {
                dragElem = Selection;
                // Stores the offset from the pointer to the element's top-left corner. For
                // example, Left 100 and a click at X 130 give -30, so a later pointer X of 200
                // places Left at 170.
                dragStart = new Point(Canvas.GetLeft(dragElem) - p.X, Canvas.GetTop(dragElem) - p.Y);
                CaptureMouse();
                Cursor = Cursors.ScrollAll;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            base.OnPreviewMouseMove(e);

            Point p = e.GetPosition(this);

            if (dragElem != null) {
                // The desired position is capped at the canvas size minus the element size minus
                // the margin, then raised to at least the margin. With a canvas width of 500, an
                // element width of 100 and a margin of 10, Left stays within 10..390. An element
                // too wide to fit is pinned at the margin.
                double x = Math.Max(DragMargin, Math.Min(dragStart.X + p.X, ActualWidth - dragElem.ActualWidth - DragMargin));
                double y = Math.Max(DragMargin, Math.Min(dragStart.Y + p.Y, ActualHeight - dragElem.ActualHeight - DragMargin));
                Canvas.SetLeft(dragElem, x);
                Canvas.SetTop(dragElem, y);

                // Each move can extend the children's extent, so MinSize is re-announced.
                OnPropertyChanged("MinSize");
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseUp(e);

            // Capture and the cursor are reset only when a drag is in progress, so other clicks
            // leave them alone.
            if (dragElem != null) {
                dragElem = null;
                ReleaseMouseCapture();
                Cursor = Cursors.Arrow;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private FrameworkElement FindDesignerItem(Point p, string name) {
            FrameworkElement res = null;
            HitTestResultCallback callback = (HitTestResult result) => {
                FrameworkElement fe = result.VisualHit as FrameworkElement;
                // The search stops at the first hit visual whose Name matches. If nothing matches,
                // res stays null and GetDesignerItem returns null.
                if (fe != null && fe.Name == name) {
                    res = fe;
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            };
            VisualTreeHelper.HitTest(this, null, callback, new PointHitTestParameters(p));

            return GetDesignerItem(res);
        }

        public PathControl FindPathControl(Point p) {
            PathControl path = null;
            HitTestResultCallback callback = (HitTestResult result) => {
                FrameworkElement fe = result.VisualHit as FrameworkElement;
                if (fe != null) {
                    // The value is overwritten on each hit, so a visual whose DataContext is not a
                    // PathControl resets it to null and the search continues with the next hit.
                    path = fe.DataContext as PathControl;
                }

                if (path != null) {
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            };
            VisualTreeHelper.HitTest(this, null, callback, new PointHitTestParameters(p));

            return path;
        }
    }
}

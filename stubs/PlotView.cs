// Stand-in for OxyPlot.WindowsForms.PlotView: the OxyPlot WinForms package is not served here.
// A plain control that implements OxyPlot's IPlotView: it attaches itself to its Model, updates the
// model on InvalidatePlot and forwards mouse down/move/up to the model's controller. It draws no plot.
using OxyPlot;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control, IPlotView
    {
        private PlotModel model;
        private IPlotController defaultController;

        public PlotModel Model
        {
            get { return model; }
            set
            {
                if (model == value)
                    return;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(null);
                model = value;
                if (model != null)
                    ((IPlotModel)model).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public IPlotController Controller { get; set; }
        public PlotModel ActualModel => model;
        Model IView.ActualModel => model;
        public IPlotController ActualController => Controller ?? (defaultController ??= new PlotController());
        IController IView.ActualController => ActualController;
        public OxyRect ClientArea => new OxyRect(0, 0, Width, Height);

        public Cursor PanCursor { get; set; }
        public Cursor ZoomHorizontalCursor { get; set; }
        public Cursor ZoomRectangleCursor { get; set; }
        public Cursor ZoomVerticalCursor { get; set; }

        public void InvalidatePlot(bool updateData = true)
        {
            if (model != null)
                ((IPlotModel)model).Update(updateData);
            if (IsHandleCreated)
                Invalidate();
        }

        /// <summary>
        /// These do nothing in this stub, whereas OxyPlot's PlotView shows the tracker and zoom
        /// rectangle, sets the mouse cursor and puts text on the clipboard; the stub also paints
        /// nothing and forwards no wheel or key input.
        /// </summary>
        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetCursorType(CursorType cursorType) { }
        public void SetClipboardText(string text) { }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs { ChangedButton = ToButton(e.Button), ClickCount = e.Clicks, Position = new ScreenPoint(e.X, e.Y) });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = new ScreenPoint(e.X, e.Y) });
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = new ScreenPoint(e.X, e.Y) });
        }

        private static OxyMouseButton ToButton(MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.Left: return OxyMouseButton.Left;
                case MouseButtons.Right: return OxyMouseButton.Right;
                case MouseButtons.Middle: return OxyMouseButton.Middle;
                default: return OxyMouseButton.None;
            }
        }
    }
}

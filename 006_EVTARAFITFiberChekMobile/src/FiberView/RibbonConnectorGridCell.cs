/*
 * Renders one cell of a ribbon connector grid as a list row: a text label plus vector icons drawn
 * into a ShapeView and chosen by the cell's state. The constructor picks a phone or non-phone
 * layout from a boolean resource, and that choice decides how OnDataItemChanged draws the cell. On
 * phones the cell gets a plain coloured disc, or a warning triangle for error states. Other
 * layouts get distinct pass, fail, error and hole icons, plus a mask over cells whose state is not
 * viewable. Each Build helper appends shapes and sets a normalizing width and height equal to the
 * extent of its own coordinates.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Mobile.UI;
using Droid = EVTARA.FIT.FiberChek.Mobile;

namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    public class RibbonConnectorGridCell : FCMListViewRow
    {
        #region Fields

        /// <summary>
        /// Read once in the constructor; it also determines whether _mask exists.
        /// </summary>
        private Boolean _isPhone;
        private TextView _label;
        private ShapeView _shapeView;
        /// <summary>
        /// Found only in the non-phone layout, so it stays null on phones and is used only in the
        /// non-phone branch.
        /// </summary>
        private View _mask;

        #endregion

        #region Constructors

        public RibbonConnectorGridCell(Context c) : base(c)
        {
            _isPhone = c.Resources.GetBoolean(Droid.Resource.Boolean.IsPhone);
            if (_isPhone)
            {
                LayoutInflater.From(c).Inflate(Droid.Resource.Layout.RibbonConnectorGridCellPhone, this);
            }
            else
            {
                LayoutInflater.From(c).Inflate(Droid.Resource.Layout.RibbonConnectorGridCell, this);
                _mask = FindViewById(Droid.Resource.Id.Mask);
            }
            _label = FindViewById<TextView>(Droid.Resource.Id.RectLabel);
            _shapeView = FindViewById<ShapeView>(Droid.Resource.Id.ShapeView);
            // Starts as a single space rather than empty text; the same value is used whenever no
            // name should show.
            _label.Text = " ";
        }

        protected override void OnDataItemChanged(object oldItem, object newItem)
        {
            IRibbonConnectorCell cell = newItem as IRibbonConnectorCell;
            // Shapes are cleared on every rebind so a recycled row never keeps the previous cell's
            // icon, including when the new item is not an IRibbonConnectorCell.
            _shapeView.Shapes.Clear();
            if (cell != null)
            {
                _label.Text = cell.Name;
                if (_isPhone)
                {
                    // On phones, error states replace the name with the warning icon; every other
                    // state keeps the name and draws a coloured disc.
                    if (cell.State == RibbonConnectorCellState.Error || cell.State == RibbonConnectorCellState.InvalidFinding)
                    {
                        BuildErrorIcon(_shapeView);
                        _label.Text = " ";
                        return;
                    }
                    else
                    {
                        BuildCircleBackground(_shapeView, cell.State);
                    }
                    return;
                }
                else // not phone
                {
                    // States with no case here, such as PartialFinding, leave the shape list empty
                    // and show only the label.
                    switch (cell.State)
                    {
                        case RibbonConnectorCellState.Pass:
                            BuildPassIcon(_shapeView);
                            break;
                        case RibbonConnectorCellState.Fail:
                            BuildFailIcon(_shapeView);
                            break;
                        case RibbonConnectorCellState.Error:
                        case RibbonConnectorCellState.InvalidFinding:
                            BuildErrorIcon(_shapeView);
                            break;
                        case RibbonConnectorCellState.Hole:
                            BuildHoleIcon(_shapeView);
                            break;
                    }
                    // The mask is shown for states that are not viewable and hidden otherwise,
                    // regardless of which icon was drawn.
                    _mask.Visibility = cell.State.IsViewable() ? ViewStates.Gone : ViewStates.Visible;
                    return;
                }
            }
            // Reached only when the new item is null or is not a cell.
            _label.Text = " ";
        }

        private void BuildCircleBackground(ShapeView view, RibbonConnectorCellState state)
        {
            // Transparent remains for any state not listed below, which gives an invisible disc.
            Color color = Color.Transparent;
            switch (state)
            {
                case RibbonConnectorCellState.Pass:
                    color = Context.Resources.GetColor(Droid.Resource.Color.Pass);
                    break;
                case RibbonConnectorCellState.Fail:
                    color = Color.Red;
                    break;
                case RibbonConnectorCellState.Error:
                case RibbonConnectorCellState.InvalidFinding:
                    color = Color.Yellow;
                    break;
                case RibbonConnectorCellState.PartialFinding:
                    color = Context.Resources.GetColor(Droid.Resource.Color.PartialFindingColor);
                    break;
                case RibbonConnectorCellState.Hole:
                    color = Color.Argb(255, 128, 128, 128);
                    break;
            }
            // Built in a 2 by 2 coordinate space, matching the normalizing width and height set
            // below.
            Ellipse ellipse = new Ellipse(1f, 1f, 1f);
            ellipse.Fill = true;
            ellipse.Color = color;
            view.Shapes.Add(ellipse);
            view.NormalizeCoordinates = true;
            view.NormalizingWidth = 2f;
            view.NormalizingHeight = 2f;
        }

        private  void BuildPassIcon(ShapeView view)
        {
            Polygon check = new Polygon();
            check.Fill = true;
            check.Color = Context.Resources.GetColor(Droid.Resource.Color.Pass);
            // Four points trace the check mark: the left end (0,9), down to the tip (8,19), up to
            // the far corner (20,0), then back in to (8,12). Because x spans 0 to 20 and y spans 0
            // to 19, the normalizing box is 20 by 19.
            check.SetPoints(new float[] { 
                0f,9f,
                8f,19f,
                20f,0f,
                8f,12f });
            view.NormalizeCoordinates = true;
            view.NormalizingWidth = 20;
            view.NormalizingHeight = 19;
            view.Shapes.Add(check);
        }

        private  void BuildFailIcon(ShapeView view)
        {
            Polygon bigx = new Polygon();
            bigx.Fill = true;
            bigx.Color = Context.Resources.GetColor(Droid.Resource.Color.Fail);
            // One diagonal bar running from the top-left corner to the bottom-right, 4 units wide
            // along the top and bottom edges of the 14 by 14 box.
            bigx.SetPoints(new float[] { 
                0,0, 
                10,14, 
                14,14, 
                4,0 });
            view.Shapes.Add(bigx);
            bigx = new Polygon();
            bigx.Color = Context.Resources.GetColor(Droid.Resource.Color.Fail);
            // The mirrored bar, running from top-right to bottom-left; together the two bars form
            // the X.
            bigx.SetPoints(new float[] { 
                14,0,
                4,14,
                0,14,
                10,0 });
            view.Shapes.Add(bigx);
            view.NormalizeCoordinates = true;
            view.NormalizingWidth = 14;
            view.NormalizingHeight = 14;
        }

        private void BuildErrorIcon(ShapeView view)
        {
            Polygon triangle = new Polygon();
            triangle.Fill = true;
            triangle.Color = Color.Yellow;
            // A triangle with its apex at top centre (5,0) and its base along y = 10, spanning the
            // full 10 by 10 box.
            triangle.SetPoints(new float[] { 
                5,0,
                10,10,
                0,10 });
            view.Shapes.Add(triangle);
            Polygon exclaimation = new Polygon();
            exclaimation.Fill = true;
            exclaimation.Color = Color.Black;
            // A bar 1 unit wide, centred at x = 5 and running from y 3.5 to 7.5, which leaves a
            // gap above the dot added next.
            exclaimation.SetPoints(new float[] { 
                4.5f,3.5f,
                5.5f,3.5f,
                5.5f,7.5f,
                4.5f,7.5f });
            view.Shapes.Add(exclaimation);
            // Placed at x 5, y 8.5, one unit below the lower end of the bar.
            Ellipse dot = new Ellipse(5f, 8.5f, .5f);
            dot.Fill = true;
            dot.Color = Color.Black;
            view.Shapes.Add(dot);
            view.NormalizeCoordinates = true;
            view.NormalizingWidth = 10;
            view.NormalizingHeight = 10;
        }

        private void BuildHoleIcon(ShapeView view)
        {
            // A grey ellipse is added first, then a white one with the same first two arguments
            // and a smaller third, both in a 30 by 30 box.
            Ellipse outerCircle = new Ellipse(15f, 15f, 15f);
            outerCircle.Fill = true;
            outerCircle.Color = Color.Argb(255, 128, 128, 128);
            view.Shapes.Add(outerCircle);
            outerCircle = new Ellipse(15f, 15f, 10f);
            outerCircle.Fill = true;
            outerCircle.Color = Color.White;
            view.Shapes.Add(outerCircle);
            view.NormalizeCoordinates = true;
            view.NormalizingWidth = 30;
            view.NormalizingHeight = 30;
        }

        #endregion
    }
}

/*
 * Moves a current-position marker along a timeline. Setting PercentValue places the control at
 * that percentage of the width of the first child in its parent Grid, provided that child is one
 * of the nine timeline scale types. It then pulls the control left by the left margin of its inner
 * currentPositionGrid and raises OnPercentValueChanged with the new value. Refresh re-runs the
 * setter with the stored value, so the marker follows a changed timeline width. MarkerColor and
 * MarkerWidth style the upper and lower marker lines together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GalvoRia.Archive.GUI.TimeLine
{
    /// <summary>
    /// Логика взаимодействия для HintCurrent.xaml
    /// </summary>
    public partial class HintCurrent : UserControl
    {
        #region Private Dataset

          /// <summary>
          /// One-shot flag: the PercentValue setter clears it at the end of every assignment.
          /// </summary>
          private bool isResize;
          /// <summary>
          /// Stored without clamping and read as a percentage, so 50 means half of the timeline
          /// width.
          /// </summary>
          private double m_PercentValue = 0;

        #endregion
        
        #region Constructors

          internal HintCurrent()
          {
              InitializeComponent();
          }

        #endregion

        #region Public Dataset

          /// <summary>
          /// Set before assigning PercentValue; it lasts for only that one assignment.
          /// </summary>
          internal bool IsResize
          {
              get { return isResize; }
              set
              {
                  isResize = value;
              }
          }

          /// <summary>
          /// Is the position of element relative to the definition of object width
          /// </summary>
          internal double PercentValue
          {
              get { return m_PercentValue; }
              // Assumes Parent is a Grid whose first child exists. If the child is none of the
              // listed types, Margin.Left keeps its previous value.
              set
              {
                  m_PercentValue = value;
                  
                  // Whether IsResize is set or not, the left margin is taken from the timeline's
                  // Width property.
                  if (!isResize)
                  {
                      // Uses an exact type comparison, so a subclass of a timeline type does not
                      // match. For example, with Width 1000 and PercentValue 25, Margin.Left
                      // becomes 250.
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine24h))
                          Margin = new Thickness(((TimeLine24h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine12h))
                          Margin = new Thickness(((TimeLine12h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine6h))
                          Margin = new Thickness(((TimeLine6h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine3h))
                          Margin = new Thickness(((TimeLine3h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine1h))
                          Margin = new Thickness(((TimeLine1h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine30m))
                          Margin = new Thickness(((TimeLine30m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine10m))
                          Margin = new Thickness(((TimeLine10m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine5m))
                          Margin = new Thickness(((TimeLine5m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine2m))
                          Margin = new Thickness(((TimeLine2m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                  }
                  else
                  {
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine24h))
                          Margin = new Thickness(((TimeLine24h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine12h))
                          Margin = new Thickness(((TimeLine12h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine6h))
                          Margin = new Thickness(((TimeLine6h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine3h))
                          Margin = new Thickness(((TimeLine3h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine1h))
                          Margin = new Thickness(((TimeLine1h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine30m))
                          Margin = new Thickness(((TimeLine30m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine10m))
                          Margin = new Thickness(((TimeLine10m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine5m))
                          Margin = new Thickness(((TimeLine5m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                      if (((Grid)Parent).Children[0].GetType() == typeof(TimeLine2m))
                          Margin = new Thickness(((TimeLine2m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                  }
                  // Clears the flag so the next assignment starts from the default branch.
                  isResize = false;

                  // Continuing the example, 25 percent gives an inner left margin of 69 * 25 / 100
                  // = 17.25, with a fixed top of 16.
                  currentPositionGrid.Margin = new Thickness(69 * m_PercentValue / 100, 16, 0, 0);

                  // Subtracts the inner offset from the computed position: 250 - 17.25 = 232.75.
                  // The control is shifted left by the same amount that the inner grid is shifted
                  // right.
                  this.Margin = new Thickness(this.Margin.Left - currentPositionGrid.Margin.Left, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);

                  // Raised on every assignment, including those made by Refresh, after both
                  // margins are updated.
                  if (OnPercentValueChanged != null)
                      OnPercentValueChanged(m_PercentValue);

              }
          }

          /// <summary>
          /// Assigning the property to itself re-runs the setter, which recomputes the margins from
          /// the current timeline width and raises the event again.
          /// </summary>
          internal void Refresh()
          {
              PercentValue = PercentValue;
          }

        #endregion

        #region Helper Dataset
        #region Propierty

          /// <summary>
          /// The getter reads only upLine, while the setter applies the brush to both lines, so the
          /// two lines stay matched.
          /// </summary>
          internal Brush MarkerColor
          {
              get
              {
                  return upLine.Stroke;
              }
              set
              {
                  upLine.Stroke = value;
                  downLine.Stroke = value;
              }
          }
          /// <summary>
          /// The getter reads only upLine and the setter writes both lines, the same pattern as
          /// MarkerColor.
          /// </summary>
          internal double MarkerWidth
          {
              get
              {
                  return upLine.StrokeThickness;
              }
              set
              {
                  upLine.StrokeThickness = value;
                  downLine.StrokeThickness = value;
              }
          }

          /// <summary>
          /// Receives the new percentage after the marker has moved.
          /// </summary>
          internal event PercentValueChangedDelegate OnPercentValueChanged;
        #endregion
        #endregion

    }
}

/*
 * Holds the show/hide state of each order grid column as a Visibility value, all starting visible.
 * Each property setter goes through SetProperty, which stores the new value and raises
 * PropertyChanged only when the value actually differs. There is no separate notification helper
 * and there are no derived properties, so every event carries exactly one column's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MultiMAMConfigurationTool
{
    /// <summary>
    /// Unlike the allocation columns, every column here has a single Visibility flag, with no
    /// paired bools or combined Decision properties.
    /// </summary>
    public class ViewmodelOrderColumns : INotifyPropertyChanged
    {
        private Visibility _VisibilityColumnProfit;
        private Visibility _VisibilityColumnCommission;
        private Visibility _VisibilityColumnSwap;
        private Visibility _VisibilityColumnTP;
        private Visibility _VisibilityColumnSL;
        private Visibility _VisibilityColumnOpenPrice;
        private Visibility _VisibilityColumnOpenTime;
        private Visibility _VisibilityColumnVolume;
        private Visibility _VisibilityColumnType;
        private Visibility _VisibilityColumnSymbol;
        private Visibility _VisibilityColumnLogin;
        private Visibility _VisibilityColumnOrder;

        /// <summary>
        /// Bindings subscribe here; the event is raised only from SetProperty.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewmodelOrderColumns"/> class.
        /// </summary>
        public ViewmodelOrderColumns()
        {
            // Visibility.Visible is the enum's zero value, which is every field's default, so
            // these assignments find the values unchanged, raise no events and only state the
            // starting layout.
            VisibilityColumnOrder = Visibility.Visible;
            VisibilityColumnLogin = Visibility.Visible;
            VisibilityColumnSymbol = Visibility.Visible;
            VisibilityColumnType = Visibility.Visible;
            VisibilityColumnVolume = Visibility.Visible;
            VisibilityColumnOpenTime = Visibility.Visible;
            VisibilityColumnOpenPrice = Visibility.Visible;
            VisibilityColumnSL = Visibility.Visible;
            VisibilityColumnTP = Visibility.Visible;
            VisibilityColumnSwap = Visibility.Visible;
            VisibilityColumnCommission = Visibility.Visible;
            VisibilityColumnProfit = Visibility.Visible;
        }

        /// <summary>
        /// Equal values return early with no event; otherwise the field is written first and then
        /// the event is raised, so a handler that reads the property sees the new value.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            // The delegate is copied to a local so that an unsubscribe between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Each setter passes its own property name as a literal, so renaming a property requires
        /// the string to change too, or bound columns stop updating.
        /// </summary>
        public Visibility VisibilityColumnProfit
        {
            get { return _VisibilityColumnProfit; }
            set { this.SetProperty(ref _VisibilityColumnProfit, value, "VisibilityColumnProfit"); }
        }

        public Visibility VisibilityColumnCommission
        {
            get { return _VisibilityColumnCommission; }
            set { this.SetProperty(ref _VisibilityColumnCommission, value, "VisibilityColumnCommission"); }
        }

        public Visibility VisibilityColumnSwap
        {
            get { return _VisibilityColumnSwap; }
            set { this.SetProperty(ref _VisibilityColumnSwap, value, "VisibilityColumnSwap"); }
        }

        /// <summary>
        /// Setting Hidden or Collapsed here raises one event, and the column bound to
        /// VisibilityColumnTP follows that value.
        /// </summary>
        public Visibility VisibilityColumnTP
        {
            get { return _VisibilityColumnTP; }
            set { this.SetProperty(ref _VisibilityColumnTP, value, "VisibilityColumnTP"); }
        }

        public Visibility VisibilityColumnSL
        {
            get { return _VisibilityColumnSL; }
            set { this.SetProperty(ref _VisibilityColumnSL, value, "VisibilityColumnSL"); }
        }

        public Visibility VisibilityColumnOpenPrice
        {
            get { return _VisibilityColumnOpenPrice; }
            set { this.SetProperty(ref _VisibilityColumnOpenPrice, value, "VisibilityColumnOpenPrice"); }
        }

        public Visibility VisibilityColumnOpenTime
        {
            get { return _VisibilityColumnOpenTime; }
            set { this.SetProperty(ref _VisibilityColumnOpenTime, value, "VisibilityColumnOpenTime"); }
        }

        public Visibility VisibilityColumnVolume
        {
            get { return _VisibilityColumnVolume; }
            set { this.SetProperty(ref _VisibilityColumnVolume, value, "VisibilityColumnVolume"); }
        }

        public Visibility VisibilityColumnType
        {
            get { return _VisibilityColumnType; }
            set { this.SetProperty(ref _VisibilityColumnType, value, "VisibilityColumnType"); }
        }

        public Visibility VisibilityColumnSymbol
        {
            get { return _VisibilityColumnSymbol; }
            set { this.SetProperty(ref _VisibilityColumnSymbol, value, "VisibilityColumnSymbol"); }
        }

        public Visibility VisibilityColumnLogin
        {
            get { return _VisibilityColumnLogin; }
            set { this.SetProperty(ref _VisibilityColumnLogin, value, "VisibilityColumnLogin"); }
        }

        /// <summary>
        /// Setting the value it already holds, such as Visible right after construction, raises no
        /// event.
        /// </summary>
        public Visibility VisibilityColumnOrder
        {
            get { return _VisibilityColumnOrder; }
            set { this.SetProperty(ref _VisibilityColumnOrder, value, "VisibilityColumnOrder"); }
        }
    }
}

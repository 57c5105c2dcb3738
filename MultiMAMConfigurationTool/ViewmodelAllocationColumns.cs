/*
 * Holds the show/hide state of the allocation grid columns and raises PropertyChanged so that
 * bound columns follow it. Most columns carry a Visibility value. The lot factor and the risk
 * multiplier each use a pair of bools, and the AND of each pair is exposed as a read-only Decision
 * property. Because a Decision property has no setter, the setters of its two inputs announce its
 * name as well. The constructor makes every column visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MultiMAMConfigurationTool
{
    public class ViewmodelAllocationColumns : INotifyPropertyChanged
    {
        private Visibility _VisibilityColumnFreeMargin;
        private Visibility _VisibilityColumnMargin;
        private Visibility _VisibilityColumnEquity;
        private Visibility _VisibilityColumnBalance;
        /// <summary>
        /// One bool of the lot factor pair; the column is shown only when this and the Auto flag
        /// are both true.
        /// </summary>
        private bool _VisibilityColumnLotFactor;
        private bool _VisibilityColumnLotFactorAuto;
        private Visibility _VisibilityColumnLeverage;
        private Visibility _VisibilityColumnGroup;
        private Visibility _VisibilityColumnName;
        /// <summary>
        /// One bool of the risk multiplier pair, combined with the Auto flag in
        /// VisibilityColumnRiskMultiplierDecision.
        /// </summary>
        private bool _VisibilityColumnRiskMultiplier;
        private bool _VisibilityColumnRiskMultiplierAuto;
        private Visibility _VisibilityColumnIncluded;
        private Visibility _VisibilityColumnLogin;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewmodelAllocationColumns"/> class.
        /// </summary>
        public ViewmodelAllocationColumns()
        {
            // Visibility.Visible is the enum's zero value and each Visibility field's default, so
            // those assignments raise nothing; the bool fields start false, so their assignments
            // do change state, before any listener can be attached.
            VisibilityColumnLogin = Visibility.Visible;
            VisibilityColumnIncluded = Visibility.Visible;
            VisibilityColumnRiskMultiplier = true;
            VisibilityColumnRiskMultiplierAuto = true;
            VisibilityColumnName = Visibility.Visible;
            VisibilityColumnGroup = Visibility.Visible;
            VisibilityColumnLeverage = Visibility.Visible;
            VisibilityColumnLotFactor = true;
            VisibilityColumnLotFactorAuto = true;
            VisibilityColumnBalance = Visibility.Visible;
            VisibilityColumnEquity = Visibility.Visible;
            VisibilityColumnMargin = Visibility.Visible;
            VisibilityColumnFreeMargin = Visibility.Visible;
        }

        /// <summary>
        /// Raises the event whether or not anything changed; used for the derived Decision names,
        /// which have no field to compare.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed after the null check cannot
            // leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Unchanged values return before assignment, so a repeated set raises no event; the name
        /// passed must match the property's name exactly or bindings to it will not refresh.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public Visibility VisibilityColumnFreeMargin
        {
            get { return _VisibilityColumnFreeMargin; }
            set { this.SetProperty(ref _VisibilityColumnFreeMargin, value, "VisibilityColumnFreeMargin"); }
        }

        public Visibility VisibilityColumnMargin
        {
            get { return _VisibilityColumnMargin; }
            set { this.SetProperty(ref _VisibilityColumnMargin, value, "VisibilityColumnMargin"); }
        }

        public Visibility VisibilityColumnEquity
        {
            get { return _VisibilityColumnEquity; }
            set { this.SetProperty(ref _VisibilityColumnEquity, value, "VisibilityColumnEquity"); }
        }

        public Visibility VisibilityColumnBalance
        {
            get { return _VisibilityColumnBalance; }
            set { this.SetProperty(ref _VisibilityColumnBalance, value, "VisibilityColumnBalance"); }
        }

        public bool VisibilityColumnLotFactor
        {
            get { return _VisibilityColumnLotFactor; }
            set 
            { 
                // SetProperty may skip its event when the value is unchanged, but the Decision
                // notification below is raised on every set.
                this.SetProperty(ref _VisibilityColumnLotFactor, value, "VisibilityColumnLotFactor");
                // For example, with Auto true, setting this from true to false raises
                // VisibilityColumnLotFactor and then VisibilityColumnLotFactorDecision, whose
                // getter now returns false.
                OnPropertyChanged("VisibilityColumnLotFactorDecision");
            }
        }

        public bool VisibilityColumnLotFactorAuto
        {
            get { return _VisibilityColumnLotFactorAuto; }
            set
            {
                this.SetProperty(ref _VisibilityColumnLotFactorAuto, value, "VisibilityColumnLotFactorAuto");
                OnPropertyChanged("VisibilityColumnLotFactorDecision");
            }
        }

        /// <summary>
        /// Both flags must be true: (true, true) gives true, while (true, false) or (false, true)
        /// gives false.
        /// </summary>
        public bool VisibilityColumnLotFactorDecision
        {
            get { return _VisibilityColumnLotFactorAuto && _VisibilityColumnLotFactor; }
        }
        
        public Visibility VisibilityColumnLeverage
        {
            get { return _VisibilityColumnLeverage; }
            set { this.SetProperty(ref _VisibilityColumnLeverage, value, "VisibilityColumnLeverage"); }
        }

        public Visibility VisibilityColumnGroup
        {
            get { return _VisibilityColumnGroup; }
            set { this.SetProperty(ref _VisibilityColumnGroup, value, "VisibilityColumnGroup"); }
        }

        public Visibility VisibilityColumnName
        {
            get { return _VisibilityColumnName; }
            set { this.SetProperty(ref _VisibilityColumnName, value, "VisibilityColumnName"); }
        }

        public bool VisibilityColumnRiskMultiplier
        {
            get { return _VisibilityColumnRiskMultiplier; }
            set 
            { 
                // Same pattern as the lot factor: the base event is raised only on change, and the
                // Decision event is raised on every set.
                this.SetProperty(ref _VisibilityColumnRiskMultiplier, value, "VisibilityColumnRiskMultiplier");
                OnPropertyChanged("VisibilityColumnRiskMultiplierDecision");
            }
        }

        public bool VisibilityColumnRiskMultiplierAuto
        {
            get { return _VisibilityColumnRiskMultiplierAuto; }
            set 
            { 
                this.SetProperty(ref _VisibilityColumnRiskMultiplierAuto, value, "VisibilityColumnRiskMultiplierAuto");
                OnPropertyChanged("VisibilityColumnRiskMultiplierDecision");
            }
        }

        /// <summary>
        /// True only when both risk multiplier flags are true; clearing either one hides the
        /// column.
        /// </summary>
        public bool VisibilityColumnRiskMultiplierDecision
        {
            get { return _VisibilityColumnRiskMultiplier && _VisibilityColumnRiskMultiplierAuto; }
        }

        public Visibility VisibilityColumnIncluded
        {
            get { return _VisibilityColumnIncluded; }
            set { this.SetProperty(ref _VisibilityColumnIncluded, value, "VisibilityColumnIncluded"); }
        }

        public Visibility VisibilityColumnLogin
        {
            get { return _VisibilityColumnLogin; }
            set { this.SetProperty(ref _VisibilityColumnLogin, value, "VisibilityColumnLogin"); }
        }
    }
}

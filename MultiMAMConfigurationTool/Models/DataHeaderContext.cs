/*
 * Holds view state for column headers: whether the included, lot-factor and risk-factor columns
 * show, a sub-order header and text, and a ShowFullExc flag. Each setter stores the value and
 * calls Notify unconditionally, so bindings refresh even when the same value is set again.
 * Defaults show the included column and hide the lot-factor and risk-factor ones.
 */
using System.ComponentModel;

namespace MultiMAMConfigurationTool.Models
{
    internal class DataHeaderContext : INotifyPropertyChanged
    {
        private bool includedHeaderVisibility = true;
        private bool lotFactorHeaderVisibility = false;
        private bool riskFactorHeaderVisibility = false;
        /// <summary>
        /// Starts true, matching the per-row default in AllocationData.
        /// </summary>
        private bool showFullExc = true;
        /// <summary>
        /// Header text starts empty rather than null, so bound labels start blank.
        /// </summary>
        private string _subOrderHeader = string.Empty;
        private string _subOrderText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool LotFactorHeaderVisibility
        {
            get { return lotFactorHeaderVisibility; }
            set
            {
                lotFactorHeaderVisibility = value;
                Notify("LotFactorHeaderVisibility");
            }
        }

        public bool RiskFactorHeaderVisibility
        {
            get { return riskFactorHeaderVisibility; }
            set
            {
                riskFactorHeaderVisibility = value;
                Notify("RiskFactorHeaderVisibility");
            }
        }

        public bool IncludedHeaderVisibility
        {
            get { return includedHeaderVisibility; }
            set
            {
                includedHeaderVisibility = value;
                Notify("IncludedHeaderVisibility");
            }
        }
        
        public string SubOrderHeader
        {
            get { return _subOrderHeader; }
            set
            {
                _subOrderHeader = value;
                Notify("SubOrderHeader");
            }
        }

        public string SubOrderText
        {
            get { return _subOrderText; }
            set
            {
                _subOrderText = value;
                Notify("SubOrderText");
            }
        }

        public bool ShowFullExc
        {
            get { return showFullExc; }
            set
            {
                showFullExc = value;
                Notify("ShowFullExc");
            }
        }

        /// <summary>
        /// Skips empty names and absent subscribers; otherwise raises with this context as sender.
        /// </summary>
        public void Notify(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using cer_dialog.utils;
using Newtonsoft.Json;

namespace cer_dialog.viewmodels
{
    public class MainWindowModel : BaseViewModel
    {
        private readonly Options m_options;
        private ChildView m_childView = ChildView.EditView;
        private bool m_showNotice;

        public MainWindowModel( Options options )
        {
            m_options = options;
            ResultViewModel = new ResultViewModel();
            EditViewModel = new EditViewModel(options, this);
        }

        public EditViewModel EditViewModel { get; }

        public ResultViewModel ResultViewModel { get; }

        /// <summary>
        /// The window's title.
        /// </summary>
        public string ProductName
        {
            get { return m_options.ProductName; }
        }

        public ChildView ChildView
        {
            get { return m_childView; }
            set
            {
                if (m_childView != value)
                {
                    m_childView = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Setting it to true raises PropertyChanged every time, and MainWindow shows the notice.
        /// </summary>
        public bool ShowNotice
        {
            get { return m_showNotice; }
            set
            {
                m_showNotice = value;
                if (value)
                {
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Writes usage.json into the report folder and uploads it alone. The report counts as
        /// sent once the result view is shown.
        /// </summary>
        public void UploadUsageAnalytics()
        {
            var usage = new Dictionary<string, object>
            {
                ["report-id"] = m_options.ReportID,
                ["report-sent"] = ChildView == ChildView.ResultView,
            };
            string usageFile = Path.Combine(m_options.ReportFolder, "usage.json");
            File.WriteAllText(usageFile, JsonConvert.SerializeObject(usage));
            PendingFiles.Upload(usageFile);
        }
    }
}

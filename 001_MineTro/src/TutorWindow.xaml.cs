/*
 * Opens a tutorial window whose content loads in the background. The constructor queues LoadData
 * on the shared worker queue, then passes the result back to the dispatcher, which hosts a Windows
 * Forms TutorControl in the panel.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.GUI;
using MineTro.GUI.Tutor;
using System.Windows.Forms.Integration;
using MineTro.ErrorReporting;
using MineTro.Resources;
using System.Windows.Threading;
using MineTro.Utils;
using MineTro.Utils.Threading;

namespace MineTro
{
    /// <summary>
    /// Interaction logic for TutorWindow.xaml
    /// </summary>
    public partial class TutorWindow : Window
    {
        public TutorWindow()
        {
            InitializeComponent();
			WorkerQueue.Shared.QueueWorkItem(obj => {
				TutorialData[] data = LoadData();
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SimpleAction(() => {
					panel.Children.Clear();
					WindowsFormsHost host = new WindowsFormsHost();
					TutorControl control = new TutorControl();
					control.Data = data;
					host.Child = control;
					panel.Children.Add(host);
				}));
			});
        }

        private TutorialData[] LoadData() {
			// The edition name picks the tutorial list: Platinum takes precedence over Pro, and
			// Express is used when neither feature set is enabled.
			return TutorialDataLoader.LoadFromPList(ServiceSettings.Shared.GetTutorialsUrl(App.EnablePlatinumFeatures ? "Platinum" : (App.EnableProFeatures ? "Pro" : "Express")));
        }
    }
}

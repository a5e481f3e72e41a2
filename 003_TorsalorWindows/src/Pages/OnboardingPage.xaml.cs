/*
 * Shows a GIF animation for each onboarding tab, choosing an embedded resource from the selected
 * tab and, for some steps, from the UI language. The animation is refreshed when the view model
 * raises OnboardingLoaded and whenever the tab selection changes. Next moves to the following tab,
 * and on the last tab it runs the model's close command. UpdateAnimation builds the resource name,
 * opens the embedded stream and hands its repeat behaviour and source to XamlAnimatedGif. Load
 * failures are logged rather than thrown.
 */
namespace Torsalor.Windows.Pages {
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Torsalor;
    using Torsalor.Logging;
    using Torsalor.Windows.ViewModels;
    using XamlAnimatedGif;

    /// <summary>
    /// Interaction logic for OnboardingPage.xaml
    /// </summary>
    public partial class OnboardingPage : BasePage {
        public OnboardingPage() : base(new OnboardingViewModel()) {
            this.InitializeComponent();

            // Handle close from model
            var model = this.Model as OnboardingViewModel;
            if (model != null) {
                model.OnboardingLoaded += this.ModelOnboardingLoaded;
                model.OnboardingUnloaded += this.ModelOnboardingUnloaded;
            }
        }

        private void ModelOnboardingLoaded(object sender, EventArgs e) {
            this.UpdateAnimation();
        }

        private void ModelOnboardingUnloaded(object sender, EventArgs e) {

        }

        private void NextClick(object sender, RoutedEventArgs e) {
            // With 8 tabs, indexes 0 to 6 advance one step. Index 7 falls through to close.
            if (this.OnboardingTabs.SelectedIndex < this.OnboardingTabs.Items.Count - 1) {
                this.OnboardingTabs.SelectedIndex++;
                return;
            }

            // Emulate "finish"
            var model = this.Model as OnboardingViewModel;
            model.CloseCommand.Execute();
        }

        private void OnboardingTabsSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.Model is OnboardingViewModel) {
                this.UpdateAnimation();
            }
        }

        private void UpdateAnimation() {
            var index = this.OnboardingTabs.SelectedIndex;
            // With no tab selected, the first tab's animation is shown.
            if (index == -1) {
                index = 0;
            }

            // Animations are numbered from 1
            index++;

            // Example: SelectedIndex 2 becomes step 3, giving "onboarding_3". With a Dutch UI this
            // becomes "onboarding_3_nl".
            var animation = string.Format("onboarding_{0}", index);

            // Step 1 and 8 are not translated
            if (!(index == 1 || index == 8)) {
                var currentCulture = Thread.CurrentThread.CurrentUICulture;
                var currentLanguage = currentCulture.TwoLetterISOLanguageName.ToLower();

                // UI languages outside this list keep the untranslated name.
                var translatable = new[] { "nl", "de", "fr" };

                // Step 5 is not translated either
                if (index != 5 && translatable.Any(l => l == currentLanguage)) {
                    animation = string.Format("onboarding_{0}_{1}", index, currentLanguage);
                }
            }

            // Load and animate animation
            try {
                // A null stream means no embedded resource has that name. For example, a missing
                // translated GIF makes the method return without falling back to the untranslated
                // one, and the current animation stays.
                var stream = Assembly
                    .GetExecutingAssembly()
                    .GetManifestResourceStream($"Torsalor.Windows.Assets.Animations.{animation}.gif");
                if (stream == null) {
                    return;
                }

                // Step 1 and 8 loop forever, the others play once
                AnimationBehavior.SetRepeatBehavior(this.OnboardingAnimation, index == 1 || index == 8 ? RepeatBehavior.Forever : new RepeatBehavior(1));
                AnimationBehavior.SetSourceStream(this.OnboardingAnimation, stream);
            } catch (Exception) {
                // The exception is swallowed. Only the resource name is logged.
                Logger.DefaultInstance.Write("Failed to load animation '" + animation + "'", "lottie");
            }
        }
    }
}

/*
 * Holds the current user's report-filter display preferences in memory, exposes them as read-only
 * properties, and raises ReportDisplaySettingsChanged whenever they change. The preferences are
 * defaults until LoadReportDisplayPreferences replaces them with what UserPreferencesService
 * returns. Each Update method changes one field, notifies listeners, then saves the whole
 * preferences object. Entering fullscreen hides the filters and their summary in memory only, and
 * leaving fullscreen reloads the stored preferences, which brings the user's own choices back.
 * Dispose must be called to detach from the FullscreenService event.
 */
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.FullscreenMode;
using QuasaRia.WebReader.Components.Preferences;

namespace QuasaRia.WebReader.Components.ReportFilters
{
    public class ReportFiltersDisplaySettingsService : IDisposable
    {
        private readonly UserPreferencesService userPreferencesService;
        private readonly FullscreenService fullscreenService;
        private readonly ErrorHandler errorHandler;

        public event Action ReportDisplaySettingsChanged;

        /// <summary>
        /// Starts as a default instance so the properties can be read before loading finishes.
        /// Loading replaces the whole object, while the Update methods and the fullscreen handler
        /// change it in place.
        /// </summary>
        private UserDisplayPreferencesDto userDisplayPreferences = new UserDisplayPreferencesDto();

        public ReportFiltersDisplaySettingsService(UserPreferencesService userPreferencesService, FullscreenService fullscreenService, ErrorHandler errorHandler)
        {
            this.userPreferencesService = userPreferencesService;
            this.fullscreenService = fullscreenService;
            this.errorHandler = errorHandler;
     
            // The event subscription keeps this instance reachable from fullscreenService until
            // Dispose removes the handler.
            fullscreenService.FullscreenModeChanged += OnFullscreenModeChanged;
        }

        public async Task LoadReportDisplayPreferences()
        {
            try
            {
            
                // If the fetch throws, the previous preferences stay in place and no change event
                // is raised; the exception goes to errorHandler instead of the caller.
                userDisplayPreferences = await userPreferencesService.GetUserPreferences();
                ReportDisplaySettingsChanged?.Invoke();
            }
            catch (Exception e)
            {
                errorHandler.OnError(e, "Could not load user preferences.", true);
            }
        }

        public bool ShowReportFilters => userDisplayPreferences.ShowReportFilters;

        public ReportFiltersDockLocation ReportDockLocation => userDisplayPreferences.ReportFiltersDockLocation;

        public bool ShowReportFiltersSummary => userDisplayPreferences.ShowReportFiltersSummary;

        public async Task UpdateShowReportFilters(bool showReportFilters)
        {
            userDisplayPreferences.ShowReportFilters = showReportFilters;
            // Listeners are notified before the save is awaited, so the UI shows the new value
            // even while saving is pending. An exception from the save reaches the caller.
            ReportDisplaySettingsChanged?.Invoke();
            await userPreferencesService.SaveUserPreferences(userDisplayPreferences);
        }

        public async Task UpdateReportFiltersDockLocation(ReportFiltersDockLocation reportDockLocation)
        {
            userDisplayPreferences.ReportFiltersDockLocation = reportDockLocation;
            ReportDisplaySettingsChanged?.Invoke();
            await userPreferencesService.SaveUserPreferences(userDisplayPreferences);
        }

        public async Task UpdateShowReportFiltersSummary(bool showReportFiltersSummary)
        {
            userDisplayPreferences.ShowReportFiltersSummary = showReportFiltersSummary;
            ReportDisplaySettingsChanged?.Invoke();
            await userPreferencesService.SaveUserPreferences(userDisplayPreferences);
        }

        private async void OnFullscreenModeChanged(object sender, FullscreenChangeEventArgs e)
        {
            if (e.IsFullscreen)
            {
                // Only the in-memory copy changes and nothing is saved, so the stored preferences
                // keep the user's choice for the reload below.
                userDisplayPreferences.ShowReportFilters = false;
                userDisplayPreferences.ShowReportFiltersSummary = false;
                ReportDisplaySettingsChanged?.Invoke();
            }
            else
            {
                // Reloading from storage restores the values that were overwritten on entering
                // fullscreen, without a separate copy of them.
                await LoadReportDisplayPreferences();
            }
        }

        public void Dispose()
        {
            fullscreenService.FullscreenModeChanged -= OnFullscreenModeChanged;
        }
    
    }
}

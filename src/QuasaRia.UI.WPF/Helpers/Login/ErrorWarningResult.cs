namespace QuasaRia.UI.WPF.Helpers.Login {
    /// <summary>
    /// Outcome of a step that can succeed, succeed with a warning, or fail with an error.
    /// </summary>
    public class ErrorWarningResult {
        private ErrorWarningResult(string errorMessage, string warningMessage) {
            ErrorMessage = errorMessage;
            WarningMessage = warningMessage;
        }

        public string ErrorMessage { get; }

        public string WarningMessage { get; }

        public bool IsError => ErrorMessage != null;

        public bool IsWarning => WarningMessage != null;

        public static ErrorWarningResult Success() {
            return new ErrorWarningResult(null, null);
        }

        public static ErrorWarningResult Error(string errorMessage) {
            return new ErrorWarningResult(errorMessage ?? string.Empty, null);
        }

        public static ErrorWarningResult Warning(string warningMessage) {
            return new ErrorWarningResult(null, warningMessage ?? string.Empty);
        }
    }
}

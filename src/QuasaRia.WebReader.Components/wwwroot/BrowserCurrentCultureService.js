export function GetBrowserLanguageCode() {
    return navigator.language;
}

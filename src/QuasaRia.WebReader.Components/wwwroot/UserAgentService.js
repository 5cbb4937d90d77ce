export function GetUserAgent() {
    return navigator.userAgent;
}

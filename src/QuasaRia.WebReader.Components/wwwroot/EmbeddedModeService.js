export function IsEmbeddedIframe() {
    return window.self !== window.top;
}

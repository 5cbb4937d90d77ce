export function OpenNewTab(url) {
    window.open(url, "_blank");
}

export function InitFullscreenService(componentRef) {
    document.addEventListener("fullscreenchange", () =>
        componentRef.invokeMethodAsync(document.fullscreenElement ? "OnFullscreenChangeEnter" : "OnFullscreenChangeExit"));
}

export function RequestFullscreen() {
    return document.documentElement.requestFullscreen();
}

export function ExitFullscreen() {
    return document.fullscreenElement ? document.exitFullscreen() : null;
}

const storageKey = "PritenexDynamicTheme";

export function GetSavedTheme() {
    return sessionStorage.getItem(storageKey);
}

// The hosting Pritenex page posts its theme as a message; it is kept for the tab and passed on.
export function InitPritenexDynamicThemeListener(componentRef) {
    window.addEventListener("message", event => {
        if (typeof event.data !== "string") return;
        sessionStorage.setItem(storageKey, event.data);
        componentRef.invokeMethodAsync("OnPritenexThemeMessage", event.data);
    });
}

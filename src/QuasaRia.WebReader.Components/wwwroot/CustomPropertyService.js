export function GetCSSCustomProperty(name) {
    return getComputedStyle(document.documentElement).getPropertyValue(name).trim();
}

export function SetCSSCustomProperty(name, value) {
    document.documentElement.style.setProperty(name, value);
}

export function setDocumentWaitCursor() {
    document.body.style.cursor = "wait";
}

export function clearDocumentWaitCursor() {
    document.body.style.cursor = "";
}

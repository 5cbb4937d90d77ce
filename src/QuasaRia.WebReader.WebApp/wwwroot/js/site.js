// Saves a file the server streams (Export to Excel) through a temporary link.
async function downloadFileFromStream(fileName, contentStreamReference) {
    const url = URL.createObjectURL(new Blob([await contentStreamReference.arrayBuffer()]));
    const anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName ?? "";
    anchor.click();
    URL.revokeObjectURL(url);
}

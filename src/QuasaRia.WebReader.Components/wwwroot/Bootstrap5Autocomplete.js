// Offers the configured items below the input as the user types; choosing one calls OnItemSelected.
export function InitAutocomplete(selector, config, componentRef) {
    const input = document.querySelector(selector);
    if (!input) return;
    const list = document.createElement("ul");
    list.className = "autocomplete-list";
    input.after(list);
    input.addEventListener("input", () => {
        const text = input.value.toLowerCase();
        list.replaceChildren();
        if (!text) return;
        for (const item of config.items.filter(i => i.label.toLowerCase().includes(text)).slice(0, 20)) {
            const li = document.createElement("li");
            li.textContent = item.label;
            li.addEventListener("mousedown", () => {
                input.value = item.label;
                list.replaceChildren();
                componentRef.invokeMethodAsync("OnItemSelected", item.value);
            });
            list.append(li);
        }
    });
    input.addEventListener("blur", () => list.replaceChildren());
}

// Broadcast desk hotkeys: a key pressed outside text fields, without Ctrl/Alt/Meta, goes to
// Panel.OnHotkey (e, k, s, 1-6 on the match desk; the object letters everywhere).
let dotnet = null;

function onKey(e) {
    if (!dotnet || e.ctrlKey || e.altKey || e.metaKey || e.repeat) return;
    const t = e.target;
    if (t && (t.isContentEditable || /^(input|textarea|select)$/i.test(t.tagName))) return;
    if (e.key.length !== 1) return;
    dotnet.invokeMethodAsync('OnHotkey', e.key.toLowerCase());
}

export function init(ref) {
    dotnet = ref;
    document.addEventListener('keydown', onKey);
}

export function dispose() {
    document.removeEventListener('keydown', onKey);
    dotnet = null;
}

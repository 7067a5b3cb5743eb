// Preparation screen: drag a .pv-window on the preview stage to move it, or its .pv-resize handle
// to resize it. The stage is the window's parent (a 16:9 box showing 1920x1080); on release the
// new rectangle goes to .NET in 1920x1080 units through OnWindowDragged.
let dotnet = null;
let drag = null;

function down(e) {
    const win = e.target.closest('.pv-window');
    if (!win || !dotnet || e.button !== 0) return;
    const p = win.parentElement, outer = p.getBoundingClientRect();
    // The preview draws inside the stage's border: its inner box is what shows 1920x1080.
    const stage = { left: outer.left + p.clientLeft, top: outer.top + p.clientTop, width: p.clientWidth, height: p.clientHeight };
    const box = win.getBoundingClientRect();
    drag = {
        win, resize: !!e.target.closest('.pv-resize'), sx: 1920 / stage.width, sy: 1080 / stage.height,
        x0: e.clientX, y0: e.clientY, left: box.left - stage.left, top: box.top - stage.top, w: box.width, h: box.height, moved: false,
    };
    e.preventDefault();
}

function rect(d, e) {
    const dx = e.clientX - d.x0, dy = e.clientY - d.y0;
    const r = d.resize
        ? { x: d.left, y: d.top, w: Math.max(8, d.w + dx), h: Math.max(5, d.h + dy) }
        : { x: d.left + dx, y: d.top + dy, w: d.w, h: d.h };
    return { x: Math.round(r.x * d.sx), y: Math.round(r.y * d.sy), w: Math.round(r.w * d.sx), h: Math.round(r.h * d.sy) };
}

function move(e) {
    if (!drag) return;
    drag.moved = true;
    const r = rect(drag, e);
    Object.assign(drag.win.style, { left: r.x / 19.2 + '%', top: r.y / 10.8 + '%', width: r.w / 19.2 + '%', height: r.h / 10.8 + '%' });
}

function up(e) {
    if (!drag) return;
    const d = drag;
    drag = null;
    if (!d.moved) return;
    const r = rect(d, e);
    dotnet.invokeMethodAsync('OnWindowDragged', Number(d.win.dataset.id), r.x, r.y, r.w, r.h);
}

export function init(stage, ref) {
    dotnet = ref;
    document.addEventListener('pointerdown', down);
    document.addEventListener('pointermove', move);
    document.addEventListener('pointerup', up);
}

export function dispose() {
    document.removeEventListener('pointerdown', down);
    document.removeEventListener('pointermove', move);
    document.removeEventListener('pointerup', up);
    dotnet = null;
}

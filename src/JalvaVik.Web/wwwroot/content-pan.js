// Centre image pan/zoom editor on the broadcast desk. panEl shows the content region; panImg is
// placed exactly as the output page places it: covering the region at zoom 100, centred, then
// moved by offsetX/offsetY region pixels. Dragging pans, the wheel zooms; each change goes to
// Panel.OnContentPan(offsetX, offsetY, zoomPct).
let st = null;

function place() {
    const { el, img, rw, rh } = st;
    if (!img.naturalWidth) return;
    const k = el.clientWidth / rw;
    const s = Math.max(rw / img.naturalWidth, rh / img.naturalHeight) * st.zoom / 100;
    const w = img.naturalWidth * s, h = img.naturalHeight * s;
    Object.assign(img.style, { position: 'absolute', maxWidth: 'none', width: w * k + 'px', height: h * k + 'px',
        left: ((rw - w) / 2 + st.x) * k + 'px', top: ((rh - h) / 2 + st.y) * k + 'px' });
}

function report() { st.ref.invokeMethodAsync('OnContentPan', Math.round(st.x), Math.round(st.y), Math.round(st.zoom)); }

function down(e) { st.drag = { x0: e.clientX, y0: e.clientY, x: st.x, y: st.y }; st.el.setPointerCapture(e.pointerId); e.preventDefault(); }
function move(e) {
    if (!st.drag) return;
    const k = st.rw / st.el.clientWidth;
    st.x = st.drag.x + (e.clientX - st.drag.x0) * k;
    st.y = st.drag.y + (e.clientY - st.drag.y0) * k;
    place();
}
function up() { if (st.drag) { st.drag = null; report(); } }
function wheel(e) {
    e.preventDefault();
    st.zoom = Math.min(500, Math.max(20, st.zoom * (e.deltaY < 0 ? 1.1 : 1 / 1.1)));
    place();
    report();
}

export function init(el, img, ref, rw, rh, x, y, zoom) {
    dispose();
    st = { el, img, ref, rw, rh, x, y, zoom, drag: null };
    el.style.aspectRatio = rw + ' / ' + rh;
    img.addEventListener('load', place);
    el.addEventListener('pointerdown', down);
    el.addEventListener('pointermove', move);
    el.addEventListener('pointerup', up);
    el.addEventListener('wheel', wheel, { passive: false });
    place();
}

export function setState(x, y, zoom, rw, rh) {
    if (!st) return;
    Object.assign(st, { x, y, zoom, rw, rh });
    st.el.style.aspectRatio = rw + ' / ' + rh;
    place();
}

export function dispose() {
    if (!st) return;
    const { el, img } = st;
    img.removeEventListener('load', place);
    el.removeEventListener('pointerdown', down);
    el.removeEventListener('pointermove', move);
    el.removeEventListener('pointerup', up);
    el.removeEventListener('wheel', wheel);
    st = null;
}

// Program monitor: scales the 1920x1080 output iframe inside el to el's width, keeping 16:9.
const observers = new WeakMap();

export function observe(el) {
    if (!el || observers.has(el)) return;
    const frame = el.querySelector('iframe');
    const fit = () => {
        const scale = el.clientWidth / 1920;
        el.style.height = (1080 * scale) + 'px';
        if (frame) Object.assign(frame.style, { width: '1920px', height: '1080px', border: '0', transformOrigin: '0 0', transform: `scale(${scale})` });
    };
    const ro = new ResizeObserver(fit);
    ro.observe(el);
    observers.set(el, ro);
    fit();
}

export function unobserve(el) {
    const ro = el && observers.get(el);
    if (ro) { ro.disconnect(); observers.delete(el); }
}

// Output page: connects to the graphics hub, replays the live state and draws every graphic the
// console takes on air. OBS loads it as a 1920x1080 browser source; ?monitor=1 is the program
// monitor (same picture, not counted as an output).
(() => {
    'use strict';
    const monitor = new URLSearchParams(location.search).get('monitor') === '1';
    if (monitor) document.body.classList.add('monitor');
    const stage = document.getElementById('stage');
    const demo = document.getElementById('demo');

    // Layer keys in back-to-front order (SceneLayerCatalog); SetLayers may reorder them.
    const LAYERS = ['ArkaPlan', 'Pencere', 'Gorsel', 'Logo', 'Ticker', 'Kadro', 'KadroCift', 'Anket', 'Alinti', 'Siradaki',
        'GeriSayim', 'Skor', 'Kusak', 'Isimlik', 'Olay', 'Cagri', 'Saat', 'Kulak', 'Reklam', 'Gecis'];
    const LAYER_OF = {
        Scoreboard: 'Skor', Lineup: 'Kadro', KadroCift: 'KadroCift', Bant: 'Kusak', Isimlik: 'Isimlik', GeriSayim: 'GeriSayim',
        Anket: 'Anket', Alinti: 'Alinti', Siradaki: 'Siradaki', Reklam: 'Reklam', Cagri: 'Cagri', SporOlay: 'Olay', Gol: 'Olay',
        Card: 'Olay', Substitution: 'Olay', Info: 'Olay', Bumper: 'Gecis',
    };
    const TRANSIENT = new Set(['Cagri', 'SporOlay', 'Gol', 'Card', 'Substitution', 'Bumper', 'Info']);
    const layers = {};
    for (const k of LAYERS) {
        const el = document.createElement('div');
        el.className = 'layer';
        el.dataset.layer = k;
        stage.appendChild(el);
        layers[k] = el;
    }

    let offset = 0;                 // server time - local time, ms
    const now = () => Date.now() + offset;
    let theme = { anim: 'kayarak' };
    let anims = {};
    let templates = {};
    const items = new Map();        // instanceId -> { kind, data, el, timer }

    const esc = s => String(s ?? '').replace(/[&<>"']/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;', "'": '&#39;' }[c]));
    const two = n => (n < 10 ? '0' : '') + n;
    const mmss = sec => two(Math.floor(sec / 60)) + ':' + two(sec % 60);
    const get = (o, path) => path.split('.').reduce((v, k) => (v == null ? undefined : v[k]), o);
    const img = src => (src ? `<img src="${esc(src)}">` : '');

    // ---- clocks -------------------------------------------------------------
    function clockText(c) {
        if (!c) return '';
        const delta = c.clockSince ? Math.max(0, Math.floor((now() - c.clockSince) / 1000)) : 0;
        const sec = c.clockMode === 'down' ? Math.max(0, c.clockBaseSec - delta) : c.clockBaseSec + delta;
        return mmss(sec);
    }
    function countdownText(d) {
        const left = Math.max(0, Math.ceil((d.targetMs - now()) / 1000));
        if (left === 0) return null;
        const h = Math.floor(left / 3600);
        return (h > 0 ? h + ':' + two(Math.floor(left / 60) % 60) : two(Math.floor(left / 60))) + ':' + two(left % 60);
    }

    // ---- data for templates: payload fields under the names the template READMEs document ----
    function polled(d) {
        const total = (d.options || []).reduce((s, o) => s + (o.votes || 0), 0);
        return (d.options || []).map(o => ({ ...o, percent: total ? Math.round((o.votes || 0) * 100 / total) : 0 }));
    }
    function side(t) { return t ? { name: t.name, shortName: t.shortName, logo: t.logoPath, color: t.color1, color2: t.color2 } : {}; }
    function tplData(kind, d) {
        switch (kind) {
            case 'Scoreboard': return { ...d, status: d.statusText, home: side(d.homeTeam), away: side(d.awayTeam), sets: d.setText,
                clock: d.clock && d.clock.clockVisible ? clockText(d.clock) : '' };
            case 'Bant': return { ...d, tag: d.label };
            case 'Card': return { ...d, team: d.teamName, color: d.teamColor };
            case 'Substitution': return { ...d, team: d.teamName, color: d.teamColor, label: d.game || 'OYUNCU DEĞİŞİKLİĞİ' };
            case 'Info': return { ...d, color: d.teamColor };
            case 'Gol': return { ...d, label: d.glabel || d.headline || d.game || 'GOL!', scorer: d.player, team: d.teamName,
                score: d.score || d.scoreText, color: d.teamColor || d.colorHome };
            case 'SporOlay': return { ...d, color: d.colorHome || d.colorAway };
            case 'Lineup': { const color = d.team && d.team.colorHome; return { ...d, color, team: { ...(d.team || {}), color } }; }
            case 'Anket': return { ...d, options: polled(d) };
            default: return d;
        }
    }

    // Fills a template clone: data-pg, data-pg-src, data-pg-list, data-pg-width, data-pg-class, data-pg-vars.
    function bind(root, data) {
        for (const list of root.querySelectorAll('[data-pg-list]')) {
            if (list.closest('[data-pg-row]')) continue;
            const row = list.__row || (list.__row = list.firstElementChild && list.firstElementChild.cloneNode(true));
            list.innerHTML = '';
            if (!row) continue;
            for (const item of get(data, list.getAttribute('data-pg-list')) || []) {
                const r = row.cloneNode(true);
                r.setAttribute('data-pg-row', '');
                fill(r, item);
                list.appendChild(r);
            }
        }
        fill(root, data, true);
    }
    function fill(root, data, skipRows) {
        const all = [root, ...root.querySelectorAll('*')].filter(e => !(skipRows && e !== root && e.closest('[data-pg-row]')));
        for (const e of all) {
            const a = e.getAttribute.bind(e);
            if (a('data-pg') != null) e.textContent = get(data, a('data-pg')) ?? '';
            if (a('data-pg-src') != null) { const v = get(data, a('data-pg-src')); if (v) e.setAttribute('src', v); else e.removeAttribute('src'); }
            if (a('data-pg-width') != null) e.style.width = (Number(get(data, a('data-pg-width'))) || 0) + '%';
            if (a('data-pg-class') != null) {
                for (const c of e.__pgClasses || []) e.classList.remove(c);
                e.__pgClasses = a('data-pg-class').split(',').map(f => String(get(data, f.trim()) ?? '')).filter(Boolean);
                for (const c of e.__pgClasses) e.classList.add(c);
            }
            if (a('data-pg-vars') != null)
                for (const f of a('data-pg-vars').split(',')) e.style.setProperty('--pg-' + f.trim(), get(data, f.trim()) ?? '');
        }
    }

    // ---- built-in looks -------------------------------------------------------
    const BUILT = {
        Scoreboard: d => {
            const h = d.homeTeam || {}, a = d.awayTeam || {};
            const clock = d.clock && d.clock.clockVisible ? `<span class="sb-clock" data-clock>${clockText(d.clock)}</span>` : '';
            return `<div class="sb ${esc(d.variant)}"><span class="sb-team" style="--c:${esc(h.color1)}">${img(h.logoPath)}${esc(h.shortName || h.name)}</span>
                <span class="sb-score">${esc(d.homeScore)}</span><span class="sb-score">${esc(d.awayScore)}</span>
                <span class="sb-team" style="--c:${esc(a.color1)}">${esc(a.shortName || a.name)}${img(a.logoPath)}</span>
                ${clock}${d.setText ? `<span class="sb-sets">${esc(d.setText)}</span>` : ''}
                ${d.statusText ? `<span class="sb-status">${esc(d.statusText)}</span>` : ''}</div>`;
        },
        Lineup: d => {
            const t = d.team || {};
            return `<div class="lu" style="--c:${esc(t.colorHome)}"><div class="lu-head">${img(t.logo)}<b>${esc(t.name)}</b><span>${esc(d.title)}</span></div>
                <ol>${(d.players || []).map(p => `<li><b>${esc(p.number || '')}</b>${esc(p.name)}<i>${esc(p.position)}</i></li>`).join('')}</ol></div>`;
        },
        KadroCift: d => {
            const col = t => `<div class="kc-side" style="--c:${esc(t.c1)}"><div class="lu-head">${img(t.logo)}<b>${esc(t.name)}</b></div>
                <ol>${(t.lineup || []).map(p => `<li><b>${esc(p.number || '')}</b>${esc(p.name)}</li>`).join('')}</ol></div>`;
            return `<div class="kc"><div class="kc-title">${esc(d.title)}</div><div class="kc-cols">${col(d.home || {})}${col(d.away || {})}</div></div>`;
        },
        Bant: d => `<div class="bant ${esc(d.style)} ${esc(d.layout)}">${d.image ? `<img class="bant-img" src="${esc(d.image)}">` : ''}
            <div>${d.label ? `<span class="bant-tag">${esc(d.label)}</span>` : ''}<div class="bant-title">${esc(d.title)}</div>
            ${d.subtitle ? `<div class="bant-sub">${esc(d.subtitle)}</div>` : ''}</div></div>`,
        Isimlik: d => `<div class="isim ${esc(d.variant)}"><div class="isim-ad">${esc(d.name)}</div>${d.title ? `<div class="isim-unvan">${esc(d.title)}</div>` : ''}</div>`,
        GeriSayim: d => `<div class="gs">${d.title ? `<div class="gs-title">${esc(d.title)}</div>` : ''}<div class="gs-time" data-countdown>${esc(countdownText(d) ?? d.doneText)}</div></div>`,
        Anket: d => `<div class="anket"><div class="anket-q">${esc(d.question)}</div>${polled(d).map(o =>
            `<div class="anket-o"><span>${esc(o.text)}</span><span class="anket-bar"><span style="width:${o.percent}%"></span></span><b>${o.percent}%</b></div>`).join('')}</div>`,
        Alinti: d => `<div class="alinti"><div class="alinti-t">“${esc(d.text)}”</div>${d.author ? `<div class="alinti-a">— ${esc(d.author)}</div>` : ''}</div>`,
        Siradaki: d => `<div class="siradaki"><span>SIRADAKİ</span>${esc(d.text)}</div>`,
        Reklam: d => {
            const it = (d.items || [])[0];
            return `<div class="reklam ${esc(d.layout)}">${d.label ? `<span class="reklam-l">${esc(d.label)}</span>` : ''}${img(d.logo)}
                <div><div class="reklam-t" data-rk-title>${esc(it ? it.ad : d.title)}</div><div class="reklam-s" data-rk-sub>${esc(it ? it.metin : d.subtitle)}</div></div>
                ${it && it.gorsel ? `<img class="reklam-g" data-rk-img src="${esc(it.gorsel)}">` : ''}</div>`;
        },
        Cagri: d => `<div class="cagri ${esc(d.style)}"><span class="cagri-i">${esc(d.icon)}</span><div><b>${esc(d.title)}</b>${d.subtitle ? `<div>${esc(d.subtitle)}</div>` : ''}</div></div>`,
        SporOlay: d => `<div class="olay" style="--c:${esc(d.colorHome || d.colorAway)}"><span class="olay-i">${esc(d.icon)}</span><div><div class="olay-l">${esc(d.label)}</div>
            <div class="olay-p">${d.number ? `<b>${esc(d.number)}</b> ` : ''}${esc(d.player)}</div></div>${d.minute ? `<span class="olay-m">${esc(d.minute)}</span>` : ''}</div>`,
        Gol: d => {
            const t = tplData('Gol', d);
            return `<div class="olay gol" style="--c:${esc(t.color)}"><span class="olay-i">⚽</span><div><div class="olay-l">${esc(t.label)}</div>
                <div class="olay-p">${d.number ? `<b>${esc(d.number)}</b> ` : ''}${esc(d.player)}${t.team ? ' · ' + esc(t.team) : ''}</div></div>
                ${t.score ? `<span class="olay-m">${esc(t.score)}</span>` : ''}${d.minute ? `<span class="olay-m">${esc(d.minute)}</span>` : ''}</div>`;
        },
        Card: d => `<div class="olay card ${esc(d.type)}" style="--c:${esc(d.teamColor)}"><span class="card-i"></span><div><div class="olay-l">${esc(d.label)}</div>
            <div class="olay-p">${d.number ? `<b>${esc(d.number)}</b> ` : ''}${esc(d.player)}${d.teamName ? ' · ' + esc(d.teamName) : ''}</div></div>${d.minute ? `<span class="olay-m">${esc(d.minute)}</span>` : ''}</div>`,
        Substitution: d => `<div class="olay sub" style="--c:${esc(d.teamColor)}"><div><div class="olay-l">${esc(d.game || 'OYUNCU DEĞİŞİKLİĞİ')}${d.teamName ? ' · ' + esc(d.teamName) : ''}</div>
            <div class="olay-p"><span class="out">▼ ${esc(d.numberOut || '')} ${esc(d.playerOut)}</span> <span class="in">▲ ${esc(d.numberIn || '')} ${esc(d.playerIn)}</span></div></div>
            ${d.minute ? `<span class="olay-m">${esc(d.minute)}</span>` : ''}</div>`,
        Info: d => `<div class="olay info" style="--c:${esc(d.teamColor)}"><div><div class="olay-p">${esc(d.title)}</div>${d.subtitle ? `<div class="olay-l">${esc(d.subtitle)}</div>` : ''}</div></div>`,
        Bumper: d => `<div class="bumper">${img(d.logoPath)}<div class="bumper-t">${esc(d.titleText)}</div><div class="bumper-s">${esc(d.subtitleText)}</div></div>`,
    };

    function render(item) {
        const t = templates[item.kind];
        if (t) {
            item.el.innerHTML = `<style>${t.css || ''}</style><div class="pg-tpl${item.el.classList.contains('in') ? ' in' : ''}">${t.html || ''}</div>`;
            for (const s of item.el.querySelectorAll('script')) s.remove();     // template scripts never run
            bind(item.el.querySelector('.pg-tpl'), tplData(item.kind, item.data || {}));
        } else {
            const f = BUILT[item.kind];
            item.el.innerHTML = f ? f(item.data || {}) : '';
        }
    }

    function animFor(layer) { return anims[layer] || theme.anim || 'kayarak'; }

    function mount(cmd) {
        const kind = cmd.kind, layer = LAYER_OF[kind] || 'Olay';
        const old = items.get(cmd.instanceId);
        if (old) { clearTimeout(old.timer); old.el.remove(); }
        const el = document.createElement('div');
        el.className = 'g a-' + animFor(layer);
        el.dataset.instance = cmd.instanceId;
        el.dataset.kind = kind;
        const item = { kind, data: cmd.data || {}, el };
        items.set(cmd.instanceId, item);
        layers[layer].appendChild(el);
        if (cmd.animateIn === false) el.classList.add('in');
        render(item);
        if (cmd.animateIn !== false) requestAnimationFrame(() => requestAnimationFrame(() => {
            el.classList.add('in');
            const tpl = el.querySelector('.pg-tpl');
            if (tpl) tpl.classList.add('in');
        }));
        if (TRANSIENT.has(kind)) {
            const d = item.data;
            const ms = d.durationMs || d.dur || 6000;
            item.timer = setTimeout(() => unmount(cmd.instanceId, true), ms);
        }
    }

    function unmount(id, animateOut) {
        const item = items.get(id);
        if (!item) return;
        items.delete(id);
        clearTimeout(item.timer);
        if (animateOut === false) { item.el.remove(); return; }
        item.el.classList.remove('in');
        item.el.classList.add('out');
        const tpl = item.el.querySelector('.pg-tpl');
        if (tpl) tpl.classList.remove('in');
        setTimeout(() => item.el.remove(), 450);
    }

    // ---- set state --------------------------------------------------------------
    function setTheme(t) {
        theme = { ...theme, ...(t || {}) };
        const r = document.documentElement.style;
        for (const k of ['accent', 'accent2', 'panel', 'panel2', 'panel3', 'text', 'muted', 'font'])
            if (theme[k]) r.setProperty('--' + k, theme[k]);
    }
    function setLayers(l) {
        anims = (l && l.anims) || {};
        (l && l.layerOrder || LAYERS).forEach((k, i) => { if (layers[k]) layers[k].style.zIndex = i + 1; });
    }
    function setLogo(src) { layers.Logo.innerHTML = src ? `<img class="logo" src="${esc(src)}">` : ''; }
    function setTicker(t) {
        if (!t || !t.active || !t.text) { layers.Ticker.innerHTML = ''; return; }
        const text = t.upper ? String(t.text).toLocaleUpperCase('tr-TR') : t.text;
        layers.Ticker.innerHTML = `<div class="ticker"><div class="ticker-run"><span>${esc(text)}</span></div></div>`;
        // The run travels its own width (the 1920px lead-in plus the text) at speed px/s.
        const run = layers.Ticker.querySelector('.ticker-run');
        run.style.animationDuration = (run.scrollWidth / Math.max(10, t.speed || 90)) + 's';
    }
    function setKulak(k) {
        layers.Kulak.innerHTML = k && k.active && k.text
            ? `<div class="kulak ${esc(k.corner || 'tr')} ${esc(k.style || 'live')}">${esc(k.text)}</div>` : '';
    }
    let clockCfg = null;
    function setClock(c) {
        clockCfg = c && c.active ? c : null;
        layers.Saat.innerHTML = clockCfg ? `<div class="saat ${esc(clockCfg.corner || 'br')}"></div>` : '';
        tick();
    }
    function setWindows(ws) {
        layers.Pencere.innerHTML = (ws || []).map(w => `<div class="win${w.showFrame ? ' framed' : ''}" style="left:${w.x}px;top:${w.y}px;width:${w.width}px;height:${w.height}px;--frame:${esc(w.frameColor)}">
            ${w.showName ? `<div class="win-name" style="background:${esc(w.nameBarColor)};color:${esc(w.nameColor)}">${esc(w.name)}</div>` : ''}</div>`).join('');
    }
    function setBackground(b) {
        layers.ArkaPlan.innerHTML = !b ? '' : `<div class="bg" style="${b.color ? 'background:' + esc(b.color) + ';' : ''}">
            ${b.image ? `<img src="${esc(b.image)}">` : ''}${b.animation ? `<iframe src="/bg/${encodeURIComponent(b.animation)}.html" tabindex="-1"></iframe>` : ''}</div>`;
    }
    let region = { x: 540, y: 180, w: 1180, h: 740 }, content = null;
    function setContentRegion(r) { if (r) region = r; drawContent(); }
    function setContent(c) { content = c; drawContent(); }
    // The image covers the region at zoom 1 (a factor: 1.5 is 150 %), centred, then moves by offsetX/offsetY region pixels.
    function drawContent() {
        if (!content || !content.image) { layers.Gorsel.innerHTML = ''; return; }
        layers.Gorsel.innerHTML = `<div class="content" style="left:${region.x}px;top:${region.y}px;width:${region.w}px;height:${region.h}px"><img></div>`;
        const im = layers.Gorsel.querySelector('img');
        im.onload = () => {
            const s = Math.max(region.w / im.naturalWidth, region.h / im.naturalHeight) * (content.zoom || 1);
            const w = im.naturalWidth * s, h = im.naturalHeight * s;
            Object.assign(im.style, { width: w + 'px', height: h + 'px',
                left: (region.w - w) / 2 + (content.offsetX || 0) + 'px', top: (region.h - h) / 2 + (content.offsetY || 0) + 'px' });
        };
        im.src = content.image;
    }

    // ---- every second: clocks, countdowns, ad rotation ---------------------------
    function tick() {
        if (clockCfg) {
            const d = new Date(now());
            const el = layers.Saat.querySelector('.saat');
            const t = two(d.getHours()) + ':' + two(d.getMinutes()) + (clockCfg.showSeconds ? ':' + two(d.getSeconds()) : '');
            if (el) el.innerHTML = (clockCfg.showDate ? `<small>${d.toLocaleDateString('tr-TR')}</small>` : '') + t;
        }
        for (const item of items.values()) {
            const d = item.data;
            if (item.kind === 'Scoreboard' && d.clock && d.clock.clockSince) {
                if (templates.Scoreboard) render(item);
                else { const c = item.el.querySelector('[data-clock]'); if (c) c.textContent = clockText(d.clock); }
            }
            if (item.kind === 'GeriSayim') { const c = item.el.querySelector('[data-countdown]'); if (c) c.textContent = countdownText(d) ?? d.doneText; }
            if (item.kind === 'Reklam') {
                if (d.untilMs && now() >= d.untilMs) { unmount(item.el.dataset.instance, true); continue; }
                const list = d.items || [];
                if (list.length > 1 && d.rotateMs > 0) {
                    const it = list[Math.floor(now() / d.rotateMs) % list.length];
                    const t = item.el.querySelector('[data-rk-title]'), s = item.el.querySelector('[data-rk-sub]'), g = item.el.querySelector('[data-rk-img]');
                    if (t) t.textContent = it.ad; if (s) s.textContent = it.metin; if (g && it.gorsel) g.src = it.gorsel;
                }
            }
        }
    }
    setInterval(tick, 1000);

    // A preset preview page hands in its templates and sample graphics instead of a hub.
    if (window.PG_PREVIEW) {
        templates = window.PG_PREVIEW.templates || {};
        for (const cmd of window.PG_PREVIEW.takes || []) mount(cmd);
        for (const item of items.values()) clearTimeout(item.timer);
        return;
    }

    // ---- hub ----------------------------------------------------------------
    const hub = new signalR.HubConnectionBuilder().withUrl('/hubs/graphics').withAutomaticReconnect([0, 1000, 2000, 5000, 10000]).build();
    hub.on('SetDemo', d => { demo.hidden = !d; });
    hub.on('SetTheme', setTheme);
    hub.on('SetLayers', setLayers);
    hub.on('SetTemplates', t => { templates = t || {}; for (const item of items.values()) render(item); });
    hub.on('SetLogo', setLogo);
    hub.on('SetTicker', setTicker);
    hub.on('SetKulak', setKulak);
    hub.on('SetClock', setClock);
    hub.on('SetWindows', setWindows);
    hub.on('SetBackground', setBackground);
    hub.on('SetContentRegion', setContentRegion);
    hub.on('SetContent', setContent);
    hub.on('ClearContent', () => setContent(null));
    hub.on('Take', mount);
    hub.on('Update', (id, data) => {
        const item = items.get(id);
        if (!item) return;
        item.data = { ...item.data, ...(data || {}) };
        render(item);
    });
    hub.on('Clear', (id, animateOut) => unmount(id, animateOut));
    hub.on('ClearAll', () => { for (const id of [...items.keys()]) unmount(id, true); });
    hub.on('Registered', () => document.body.classList.add('ready'));

    async function register() {
        try { offset = (await hub.invoke('GetServerTime')) - Date.now(); } catch { offset = 0; }
        await hub.invoke(monitor ? 'RegisterAsMonitor' : 'RegisterAsOutput');
    }
    hub.onreconnected(register);
    (async function start() {
        try { await hub.start(); await register(); }
        catch { setTimeout(start, 3000); }
    })();
})();

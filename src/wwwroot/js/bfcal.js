// Calendar timeline (BFTimeLine) and statistics plot (BFPlot), drawn by vis-timeline into #visualization.
window.bfcal = {
    tl: null, plot: null, items: null, view: null, groups: null,
    edId: null, selGrp: null, ngrp: false, flt: '', opc: 0, shade: false,
    // BFTimeLine's DotNetObjectReference, handed to bfmap.ToggleContentView when the calendar shows
    get dn() { return bfmap.cvRef; },

    // item {id, cont, classNames, type, start, end, group} from BFTimeLine -> vis item; no group means "G0"
    itm(o) {
        const t = o.type == 'marker' ? 'point' : o.type || 'box', i = {
            id: o.id, content: o.cont, className: o.classNames, start: o.start,
            type: o.end || (t != 'range' && t != 'background') ? t : 'box', group: o.group || 'G0'
        };
        if (o.end) i.end = o.end;
        return i;
    },
    grp(g) { return { id: g.id, content: g.cont, title: g.nam, className: g.classNames }; },
    off(id) { const g = this.groups.get(id); return !!g && (g.className || '').includes('disabled'); },
    txt(h) { return (h || '').replace(/<[^>]*>/g, ' ').toLowerCase(); },

    async onAdd(i, cb) {
        const c = this;
        i.group = i.group || 'G0';
        if (await c.dn.invokeMethodAsync('GetIsModal')) return cb(null);
        if (c.off(i.group)) { c.dn.invokeMethodAsync('ShowAlert', 7); return cb(null); }
        i.content = await c.dn.invokeMethodAsync('FmtItemContent', '', true);
        i.editable = { updateTime: true, updateGroup: true, remove: true };
        cb(i);
        c.edId = i.id;
        c.tl.setSelection([i.id]);
        c.dn.invokeMethodAsync('OnNewItemJS', i.id, i.start, i.group);
    },
    onMove(i, cb) {
        if (this.off(i.group)) { this.dn.invokeMethodAsync('ShowAlert', 6); return cb(null); }
        cb(i);
        this.dn.invokeMethodAsync('OnItemMoved', i.id, i.group, i.start, i.end || null);
    },
    async onSel(ids) {
        const c = this;
        if (!await c.dn.invokeMethodAsync('CanSelect')) return c.tl.setSelection(c.edId ? [c.edId] : []);
        c.dn.invokeMethodAsync('OnItemSelChanged', ids);
    },
    async onClick(p) {
        const c = this;
        if (p.what == 'group-label') {
            if (await c.dn.invokeMethodAsync('OnGroupSel', p.group)) { c.markGrp(p.group); c.tl.setSelection([]); }
        } else if (c.selGrp && p.item == null) {
            c.markGrp(null);
            c.dn.invokeMethodAsync('OnGroupSel', null);
        }
    },
    markGrp(id) {
        const c = this;
        [c.selGrp, id].forEach((g, k) => {
            const o = g && c.groups.get(g), n = (o && o.className) || '';
            if (o) c.groups.update({ id: g, className: k ? n + ' sel' : n.replace(' sel', '') });
        });
        c.selGrp = id;
    },
    hideEmpty() {
        const c = this;
        c.groups.remove(c.groups.getIds({ filter: g => g.id != 'G0' && !c.items.getIds({ filter: i => i.group == g.id }).length }));
    },

    GetBFCIcons() {
        const s = new Set();
        for (const sh of document.styleSheets) {
            try { for (const r of sh.cssRules) for (const m of (r.selectorText || '').matchAll(/\.(?:bfi|bic)-([0-9a-f]+)\b/g)) s.add(parseInt(m[1], 16)); } catch { }
        }
        return [...s].sort((a, b) => a - b);
    },
    SelectItems(ids) { this.tl?.setSelection(ids || [], { focus: !!(ids && ids.length) }); },
    Fit() { (this.plot || this.tl)?.fit(); },
    // 0 today, 1 this week, 2/3/4 the week/month/year around the shown date
    ZoomTo(z) {
        const w = this.tl.getWindow(), d = new Date(z < 2 ? Date.now() : (w.start.valueOf() + w.end.valueOf()) / 2);
        d.setHours(0, 0, 0, 0);
        if (z == 1 || z == 2) d.setDate(d.getDate() - (d.getDay() + 6) % 7);
        else if (z == 3) d.setDate(1);
        else if (z == 4) d.setMonth(0, 1);
        const e = new Date(d);
        if (z == 0) e.setDate(e.getDate() + 1);
        else if (z < 3) e.setDate(e.getDate() + 7);
        else if (z == 3) e.setMonth(e.getMonth() + 1);
        else e.setFullYear(e.getFullYear() + 1);
        this.tl.setWindow(d, e);
    },
    // draws the item as given (an end it no longer has is removed); drawn while the history page hides the
    // timeline, it is measured anew once the timeline shows (its first redraw)
    UpdateItem(o) {
        const t = this.tl;
        this.items.update({ ...this.itm(o), end: o.end || null });
        if (!t.dom.root.offsetWidth) t.once('changed', () => t.redraw());
    },
    // ends editing: removes the item, or renames a new item to its stored id (nid)
    OnEditCancel(o, rem, nid, hide) {
        const c = this, i = o.id != null && c.items.get(o.id);
        c.edId = null;
        if (i && (rem || nid)) c.items.remove(o.id);
        if (i && !rem && nid) { c.items.add({ ...i, id: nid, editable: false }); c.tl.setSelection([nid]); }
        else if (i && !rem) c.items.update({ id: o.id, editable: false });
        if (hide) c.hideEmpty();
    },
    HideShowGroups() { this.ngrp = !this.ngrp; this.tl.setGroups(this.ngrp ? null : this.groups); },
    SetEditItem(id) {
        this.edId = id;
        this.items.update({ id, editable: { updateTime: true, updateGroup: true, remove: false } });
        this.tl.setSelection([id]);
    },
    GetCurDt() {
        const w = this.tl.getWindow(), d = new Date((w.start.valueOf() + w.end.valueOf()) / 2);
        d.setMinutes(0, 0, 0);
        return d;
    },
    AddNewItem(o, glst) {
        const c = this;
        (glst || []).forEach(g => c.groups.get(g.id) || c.groups.add({ id: g.id, content: g.gname }));
        c.items.add({ ...c.itm(o), editable: { updateTime: true, updateGroup: true, remove: true } });
        c.edId = o.id;
        c.tl.setSelection([o.id]);
    },
    ChangeCurGroup(g, hide) {
        const c = this;
        if (!c.groups.get(g.id)) c.groups.add(c.grp(g));
        c.items.update({ id: c.edId, group: g.id });
        if (hide) c.hideEmpty();
    },
    // v: a duration "[d.]hh:mm:ss", an ISO date/time or null, written into the end inputs of #ipg_end
    SetEndInputValue(v) {
        const el = document.getElementById('ipg_end');
        if (!el) return;
        const dt = el.querySelector('input[type=date]'), tm = el.querySelector('input[type=time]'), p = n => String(n).padStart(2, '0');
        if (v == null) { if (dt) dt.value = ''; tm.value = ''; return; }
        if (!v.includes('T')) { tm.value = v.replace(/^\d+\./, '').substring(0, 5); return; }
        const d = new Date(v);
        if (dt) dt.value = d.getFullYear() + '-' + p(d.getMonth() + 1) + '-' + p(d.getDate());
        tm.value = p(d.getHours()) + ':' + p(d.getMinutes());
    },
    ClearGroupSel() { if (this.groups) this.markGrp(null); },
    FilterItems(t, reset) { this.flt = reset ? '' : (t || '').toLowerCase(); this.view.refresh(); },
    // v is the fade of the items, 0 (none) .. 0.3
    ChangeItemOpc(v) {
        this.opc = v;
        const e = document.querySelector('#visualization .vis-itemset');
        if (e) e.style.opacity = 1 - v;
    },
    CreateTimelineSvg(etp) { this.exp('kalender', etp == 1); },
    ExportSvg(png) { this.exp('statistik', png == 1); },
    // SVG (or PNG) of #visualization with the page's styles, downloaded as a file; the copy gets its size in
    // pixels, as its height var(--bf-cal-box-h) / var(--bf-plot-box-h) is defined by its parent only
    exp(nm, png) {
        const v = document.getElementById('visualization'), w = v.offsetWidth, h = v.offsetHeight, el = v.cloneNode(true);
        el.style.width = w + 'px'; el.style.height = h + 'px';
        let css = '';
        for (const sh of document.styleSheets) { try { for (const r of sh.cssRules) css += r.cssText; } catch { } }
        const url = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(`<svg xmlns="http://www.w3.org/2000/svg" width="${w}" height="${h}"><style><![CDATA[${css}]]></style><foreignObject width="100%" height="100%">${new XMLSerializer().serializeToString(el)}</foreignObject></svg>`);
        const dl = (href, ext) => { const a = document.createElement('a'); a.href = href; a.download = nm + ext; a.click(); };
        if (!png) return dl(url, '.svg');
        const img = new Image();
        img.onload = () => {
            const cv = document.createElement('canvas');
            cv.width = w; cv.height = h;
            cv.getContext('2d').drawImage(img, 0, 0);
            dl(cv.toDataURL('image/png'), '.png');
        };
        img.src = url;
    },
    Dispose(nm) {
        const k = nm == 'bfplot' ? 'plot' : 'tl';
        this[k]?.destroy();
        this[k] = null;
    },
    TogglePlotShade() {
        this.shade = !this.shade;
        this.plot?.setOptions({ shaded: { enabled: this.shade } });
        document.getElementById('btTgShade')?.classList.toggle('active', this.shade);
    }
};

window.bfapp = window.bfapp || {};
// items and groups as BFTimeLine.UpdateTLine sends them; rebuilt on every Show, as #visualization is new then
bfapp.CreateTimeLn = function (items, groups) {
    const c = bfcal;
    c.tl?.destroy();
    c.edId = c.selGrp = null;
    c.ngrp = false;
    c.flt = '';
    c.items = new vis.DataSet(items.map(o => c.itm(o)));
    c.view = new vis.DataView(c.items, { filter: i => !c.flt || c.txt(i.content).includes(c.flt) });
    c.groups = new vis.DataSet(groups.map(g => c.grp(g)));
    c.tl = new vis.Timeline(document.getElementById('visualization'), c.view, c.groups, {
        locale: 'de', height: '100%', multiselect: true, groupOrder: 'id',
        editable: { add: true, updateTime: false, updateGroup: false, remove: false },
        onAdd: (i, cb) => c.onAdd(i, cb),
        onMove: (i, cb) => c.onMove(i, cb),
        onRemove: (i, cb) => { cb(i); c.edId = null; c.dn.invokeMethodAsync('OnCurItemRemoved'); }
    });
    c.tl.on('select', p => c.onSel(p.items));
    c.tl.on('click', p => c.onClick(p));
    c.ChangeItemOpc(c.opc);
};
// items {id, x, end?, y, group "gpN"}, groups {id N, ltx, dtx} or null, lgd shows the legend, f.v is the axis title
bfapp.InitBFPlot = function (items, grps, lgd, f) {
    const c = bfcal, bar = items.some(i => i.end);
    c.plot?.destroy();
    c.plot = new vis.Graph2d(document.getElementById('visualization'), new vis.DataSet(items),
        grps && new vis.DataSet(grps.map(g => ({ id: 'gp' + g.id, content: g.dtx + ' (' + g.ltx + ')' }))), {
        style: bar ? 'bar' : 'line', drawPoints: !bar, locale: 'de', height: '100%', legend: !!(lgd && grps),
        shaded: { enabled: c.shade }, dataAxis: { left: { title: { text: f.v } } }
    });
};

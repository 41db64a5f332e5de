(function () {
  var m = window.bfmap = window.bfmap || {}, gj = new ol.format.GeoJSON(), back = 0, queue = [], GRN = '#2e7d32', SEL = '#fd7e14';
  m.cv = null;    // shown content view
  m.cvRef = null; // its dialog's DotNetObjectReference
  m.sel = {};
  m.ly = {};
  m.opc = {};

  function cvEl() { return document.querySelector('.content-view'); }
  function drop(cv) { return cv.parentElement.querySelector(':scope > .map-drop'); }
  function fsCls(c, b) { var e = document.getElementById('fs-map'); if (e) e.classList.toggle(c, b == null ? undefined : !!b); }
  function rd(o) { return gj.readFeatures(o, { dataProjection: 'EPSG:3857' }); }
  function src(i) { return i === 1 ? m.ts : m.fs; }
  function redraw() { m.ly.flv.changed(); m.ly.trv.changed(); }

  // history entry {cur, sub}; waits while our own history.back() is under way
  m.hist = function (st, rep) {
    if (back) { queue.push([st, rep]); return; }
    var c = history.state;
    if (!rep && c && c.cur === st.cur && c.sub === st.sub) return;
    rep ? history.replaceState(st, '', '') : history.pushState(st, '', '');
  };

  addEventListener('popstate', function (e) {
    if (back) {
      back = 0;
      var q = queue;
      queue = [];
      q.forEach(function (a) { m.hist(a[0], a[1]); });
      return;
    }
    var s = e.state || {}, cv = cvEl();
    if (cv && !cv.classList.contains('d-none')) {
      if (m.cvRef) m.cvRef.invokeMethodAsync('OnBrowserBtn', s.cur || 'bfmn', s.sub || null);
      else m.OnMapDropClick(true, false);
    }
    else if (s.cur && s.cur !== 'bfmn' && m.ref && document.getElementById('map')) m.ref.invokeMethodAsync('ReopenDialog', s.cur);
  });

  m.ToggleContentView = function (v, r, o) {
    var cv = cvEl(), d;
    if (!cv) return;
    if (m.cv) cv.classList.remove(m.cv);
    cv.classList.add(v);
    cv.classList.remove('d-none');
    if ((d = drop(cv))) d.classList.remove('d-none');
    m.cv = v;
    m.cvRef = r || null;
    m.hist({ cur: v }, !!(o && o.del));
    if (window.bfapp) bfapp.ToggleBfSidebar(false);
  };

  // hb !== false: also step back over the dialog's history entry
  m.OnMapDropClick = function (cl, hb) {
    var cv = cvEl(), d, s = history.state;
    if (cv) {
      if (m.cv) cv.classList.remove(m.cv);
      cv.classList.add('d-none');
      if ((d = drop(cv))) d.classList.add('d-none');
    }
    m.cv = m.cvRef = null;
    if (hb !== false && s && s.cur && s.cur !== 'bfmn') { back = 1; history.back(); }
    if (m.ref && document.getElementById('map')) m.ref.invokeMethodAsync('OnMapDropClicked');
  };

  function sty(f) {
    var fs = f.get('features'), n = fs ? fs.length : 1;
    var s = fs ? fs.some(function (x) { return m.sel[x.getId()]; }) : m.sel[f.getId()];
    if (f.getGeometry().getType() === 'Point')
      return new ol.style.Style({
        image: new ol.style.Circle({ radius: n > 1 ? 10 : 6, fill: new ol.style.Fill({ color: s ? SEL : GRN }), stroke: new ol.style.Stroke({ color: '#fff', width: 2 }) }),
        text: n > 1 ? new ol.style.Text({ text: '' + n, fill: new ol.style.Fill({ color: '#fff' }) }) : undefined
      });
    return new ol.style.Style({ stroke: new ol.style.Stroke({ color: s ? SEL : GRN, width: s ? 3 : 2 }), fill: new ol.style.Fill({ color: 'rgba(46,125,50,.2)' }) });
  }
  var insSty = new ol.style.Style({ stroke: new ol.style.Stroke({ color: '#0d6efd', width: 3, lineDash: [6, 4] }), fill: new ol.style.Fill({ color: 'rgba(13,110,253,.15)' }) });

  // map popup (MPopup, #map-popup) follows the clicked point
  function popPos() {
    var el = document.getElementById('map-popup'), p = el && m.pop && m.map.getPixelFromCoordinate(m.pop), b;
    if (!el) return;
    el.classList.toggle('show', !!p);
    if (!p) return;
    b = m.map.getTargetElement().getBoundingClientRect();
    el.style.left = b.left + p[0] + 'px';
    el.style.top = b.top + p[1] + 'px';
  }

  // selection: ba adds to it; areas and trees are never selected together
  function setSel(id, ba) {
    var k = Object.keys(m.sel)[0];
    if (!id || !ba || !k || (k.indexOf('F-') === 0) !== (id.indexOf('F-') === 0)) m.sel = {};
    if (id) m.sel[id] = 1;
    redraw();
  }

  function onClick(e) {
    var L = m.ly, f = m.map.forEachFeatureAtPixel(e.pixel, function (x) { return x; }, { hitTolerance: 4, layerFilter: function (l) { return l === L.flv || l === L.trv; } });
    var fs = f && f.get('features'), ba = e.originalEvent.shiftKey, id;
    if (fs && fs.length > 1) {
      m.map.getView().fit(ol.extent.boundingExtent(fs.map(function (x) { return x.getGeometry().getCoordinates(); })), { duration: 300, padding: [80, 80, 80, 80], maxZoom: 20 });
      return;
    }
    if (fs) f = fs[0];
    id = f ? '' + f.getId() : null;
    m.ref.invokeMethodAsync('CanShowPopup', e.coordinate).then(function (ok) { m.pop = ok ? e.coordinate : null; popPos(); });
    setSel(id, ba);
    m.ref.invokeMethodAsync('MapSelChange', id, false, ba);
  }

  m.InitMap = async function (r, o) {
    var cfg = m.cfg || (m.cfg = (await (await fetch('appsettings.json')).json()).MapTiles || {});
    var L = m.ly = {}, fe = document.getElementById('fs-map'), b = document.createElement('button'), c = document.createElement('div');
    function xyz(k, v, z) { return L[k] = new ol.layer.Tile({ source: new ol.source.XYZ({ url: cfg[k] }), visible: v, zIndex: z, opacity: m.opc[k] || 1 }); }
    m.ref = r;
    m.sel = {};
    m.pop = null;
    m.opc = { bsms: .45, osm: .45, flv: .55 };
    m.fs = new ol.source.Vector();
    m.ts = new ol.source.Vector();
    m.is = new ol.source.Vector();
    L.flv = new ol.layer.Vector({ source: m.fs, style: sty, zIndex: 2, opacity: m.opc.flv });
    L.trv = new ol.layer.Vector({ source: o.uc ? new ol.source.Cluster({ distance: 30, source: m.ts }) : m.ts, style: sty, zIndex: 4 });
    b.type = 'button';
    b.innerHTML = '<i class="bi bi-layers"></i>';
    b.onclick = function () { m.ToggleLSwitcher(); };
    c.className = 'ol-lsw ol-unselectable ol-control';
    c.appendChild(b);
    if (m.map) m.map.setTarget(null);
    m.map = new ol.Map({
      target: 'map',
      layers: [xyz('bsmo', true, 0), xyz('bsms', true, 1), xyz('osm', false, 1), L.flv, new ol.layer.Vector({ source: m.is, style: insSty, zIndex: 3 }), L.trv],
      view: new ol.View({ center: [o.vcfg[0], o.vcfg[1]], zoom: o.vcfg[2] }),
      controls: ol.control.defaults.defaults().extend([new ol.control.Control({ element: c })])
    });
    m.map.on('moveend', function () {
      var x = m.map.getView().calculateExtent(m.map.getSize());
      m.ref.invokeMethodAsync('MapOnAfterMove', [x[0], x[3], x[2], x[1]]); // [tx, ty, bx, by]
    });
    m.map.on('singleclick', onClick);
    m.map.on('postrender', popPos);
    // backdrop click: a dialog in edit mode stays open
    fe.addEventListener('click', function (e) {
      if (!e.target.classList.contains('map-drop') || !m.cvRef || !/^bf(cts|obj|timeln)$/.test(m.cv)) return;
      e.stopPropagation();
      m.cvRef.invokeMethodAsync('GetIsModal').then(function (md) { if (!md) m.OnMapDropClick(true, true); });
    }, true);
  };

  // i: 1 = trees, none = areas
  m.AddJsonLayer = function (fc, i) { var s = src(i); s.clear(); s.addFeatures(rd(fc)); };
  m.AddVFeat = function (ft, i) { m.SpliceVFt(ft, i); src(i).addFeatures(rd(ft)); };
  m.SpliceVFt = function (ft, i) { var s = src(i), f = s.getFeatureById(ft.id); if (f) s.removeFeature(f); };
  m.SelFeat = function (ft) { setSel(ft.id); };
  m.CancelSel = function () { setSel(null); };
  m.CenterOnPt = function (pt) { m.map.getView().animate({ center: pt, duration: 400 }); };
  // EPSG:3857 point as "lon, lat"
  m.PtToCoordsXY = function (pt) { var c = ol.proj.toLonLat(pt); return c[0].toFixed(6) + ', ' + c[1].toFixed(6); };
  m.InsertFeatStart = function (ft) { m.is.clear(); m.is.addFeatures(rd(ft)); };
  m.InsertFeatCancel = function () { m.is.clear(); };
  m.CloseMapPopup = function () { m.pop = null; popPos(); };

  // layer keys: bsmo, bsms, osm, cb{n}, cs{n}, flv; v null toggles; returns the new visibility
  m.ToggleLayer = function (k, v) {
    var l = m.ly[k];
    if (!l) return false;
    l.setVisible(v == null ? !l.getVisible() : !!v);
    if (m.opc[k]) l.setOpacity(m.opc[k]);
    return l.getVisible();
  };
  // customer WMS: cb{n} base, cs{n} overlay
  m.ToggleCstLayer = function (k, w) {
    var ov = k.indexOf('cs') === 0;
    if (!m.ly[k]) {
      m.ly[k] = new ol.layer.Tile({ zIndex: ov ? 1 : 0, source: new ol.source.TileWMS({ url: w.url, params: { LAYERS: w.lyr } }) });
      m.map.addLayer(m.ly[k]);
      if (ov && !m.opc[k]) m.opc[k] = .45;
    }
    m.ToggleLayer(k, true);
  };
  m.SetLayerParam = function (k, p, v) {
    var s = m.ly[k] && m.ly[k].getSource(), o = {};
    o[p] = v;
    if (s && s.updateParams) s.updateParams(o);
  };
  m.SetLayerOpc = function (k, v) { m.opc[k] = v; if (m.ly[k]) m.ly[k].setOpacity(v); };
  m.SetFlOpc = function (v) { m.SetLayerOpc('flv', v); };

  m.ToggleLSwitcher = function (b) { fsCls('lsw', b); };
  m.ToggleMapResBox = function () { fsCls('rbx'); };
  m.ToggleMapThumbs = function () { fsCls('no-tmb'); };
  m.ToggleMapFilterBar = function () { fsCls('flt'); };
  m.ToggleFlaePopup = function () { if (m.ref) m.ref.invokeMethodAsync('ToggleFlPopup'); };
})();

window.hasMd = function (n) { return !!window[n]; };
window.getState = function () { return document.readyState; };

(function () {
  var a = window.bfapp = window.bfapp || {}, T = '[data-bs-toggle=dropdown]', CK = 'bflp=';
  // dropdown toggles matching sel, or inside what matches it
  function tgs(sel) {
    var r = [];
    document.querySelectorAll(sel).forEach(function (e) { r.push.apply(r, e.matches(T) ? [e] : e.querySelectorAll(T)); });
    return r;
  }
  function dd(e) { return bootstrap.Dropdown.getOrCreateInstance(e); }
  function hist(st, rep) { window.bfmap.hist(st, rep); }
  function subSt(s) { var c = history.state && history.state.cur; return s ? { cur: c, sub: s } : { cur: c }; }

  a.Main = Object.assign(a.Main || {}, {
    getLang: function () { return navigator.language; },
    // 1 (DispMode.SinglePane) = single-pane phone layout
    getCurScreenMd: function () { return matchMedia('(max-width:768.5px),(max-width:1080px) and (max-height:599.5px)').matches ? 1 : 0; },
    webDownload: function (fn, mime, data) {
      var l = document.createElement('a');
      l.href = URL.createObjectURL(new Blob([data], { type: mime }));
      l.download = fn;
      l.click();
      setTimeout(function () { URL.revokeObjectURL(l.href); }, 1000);
    }
  });

  a.NetConn = {
    Init: function (r) {
      var n = a.NetConn;
      n.ref = r;
      n.f = n.f || function () { if (n.ref) n.ref.invokeMethodAsync('INetConn.StatusChanged', navigator.onLine); };
      addEventListener('online', n.f);
      addEventListener('offline', n.f);
      n.f();
    },
    Dispose: function () {
      var n = a.NetConn;
      removeEventListener('online', n.f);
      removeEventListener('offline', n.f);
      n.ref = null;
    }
  };

  a.ToggleBfSidebar = function (b) {
    var h = document.querySelector('.bf-header');
    if (h) h.classList.toggle('sdp-show', b == null ? undefined : !!b);
  };
  // sub page of the shown dialog: a new history entry, so back returns to the page before
  a.SetHSubState = function (s) { hist(subSt(s)); };

  // PWA cache of lazily loaded scripts
  a.LoadJSFromPWACache = async function (f) {
    if (!window.caches) return false;
    var r = await (await caches.open('bfjs')).match(f);
    if (!r) return false;
    a.AppendScript(await r.text());
    return true;
  };
  a.AppendScript = function (b) {
    var t = typeof b === 'string' ? b : new TextDecoder().decode(b), s = document.createElement('script');
    s.text = t;
    document.head.appendChild(s);
    return t;
  };
  a.AppendToPWACache = async function (f, s) {
    if (window.caches) await (await caches.open('bfjs')).put(f, new Response(s, { headers: { 'Content-Type': 'text/javascript' } }));
  };

  a.bfCt = Object.assign(a.bfCt || {}, {
    hasLandingPgCookie: function () { return document.cookie.split('; ').some(function (c) { return c.indexOf(CK) === 0; }); },
    createLandingPgCookie: function () { document.cookie = CK + '1; max-age=31536000; path=/; SameSite=Lax'; },
    getCurHistState: function () { var s = history.state; return s && s.cur ? s : null; },
    replaceHist: function (c) { hist({ cur: c }, true); },
    // set: new entry with the sub page; clear: drop sub from the current entry
    setHistSub: function (s) {
      var c = history.state;
      if (s) hist(subSt(s));
      else if (c && c.sub) hist(subSt(null), true);
    },
    regWindowResize: function () {
      if (a.bfCt.rsz) return;
      var md = a.Main.getCurScreenMd();
      a.bfCt.rsz = function () {
        var n = a.Main.getCurScreenMd(), m = window.bfmap;
        if (n === md) return;
        md = n;
        if (m.cvRef && /^bf(cts|obj)$/.test(m.cv)) m.cvRef.invokeMethodAsync('OnScreenSizeChanged', '' + n);
      };
      addEventListener('resize', a.bfCt.rsz);
    },
    hasCVel: function () { return !!document.querySelector('.content-view'); },
    HdBtnPress: function (cmd) {
      tgs('.dct .header').forEach(function (e) { dd(e).hide(); });
      return cmd;
    },
    unregHdDropDown: function () {
      tgs('.dct .header').forEach(function (e) { var i = bootstrap.Dropdown.getInstance(e); if (i) i.dispose(); });
    },
    refreshCtSwiper: function () {
      var e = document.querySelector('.dct .swiper');
      if (e) e.swiper ? e.swiper.update() : new Swiper(e, {});
    },
    resetCtSwiper: function (ms) {
      var e = document.querySelector('.dct .swiper');
      if (e && e.swiper) e.swiper.slideTo(0, ms);
    },
    // [all, type1, type2, type3]
    updCtFltChk: function (v) {
      document.querySelectorAll('.dct input.ct-flt').forEach(function (e, i) { e.checked = !!v[i]; });
    },
    // opens the contact person added last
    toggleAspAcc: function () {
      setTimeout(function () {
        var c = document.querySelectorAll('.dct .collapse');
        if (c.length) bootstrap.Collapse.getOrCreateInstance(c[c.length - 1]).show();
      }, 50);
    },
    onCtLinkClick: function (s, ad) {
      var r = window.bfmap.cvRef, ok = false, f = function () { ok = true; };
      addEventListener('blur', f, { once: true });
      location.href = s + ad;
      setTimeout(function () {
        removeEventListener('blur', f);
        if (!ok && r) r.invokeMethodAsync('OnQBtnLinkFailed', s, ad);
      }, 1500);
    },
    selectDropdownItm: function (id, tx) {
      var e = document.getElementById(id);
      if (e) e.textContent = tx;
    },
    setElFocus: function (sel, ms) {
      setTimeout(function () { var e = document.querySelector(sel); if (e) e.focus(); }, ms || 0);
    },
    // opens the dropdown in s1 and closes those in s2
    showDropDown: function (s1, s2) {
      tgs(s2).forEach(function (e) { var i = bootstrap.Dropdown.getInstance(e); if (i) i.hide(); });
      tgs(s1).forEach(function (e) { dd(e).show(); });
    },
    // dropdown of the focused input (or of sel) after ms
    openInputDropDown: function (f, ms, sel) {
      setTimeout(function () {
        var e = sel ? document.querySelector(sel) : document.activeElement;
        if (e && e.matches(T)) dd(e).show();
      }, ms || 0);
    },
    onCtdSelKeyDown: function () {
      var e = window.event, i = e && e.key === 'ArrowDown' && e.target.parentElement.querySelector('.dropdown-menu input');
      if (i) { e.preventDefault(); i.focus(); }
    },
    // nested dropdown: Bootstrap (capture phase) has opened it; keep the parent menu open
    onDDownSubLinkClick: function () { window.event.stopPropagation(); },
    // calendar (BFTimeLine)
    clearInput: function (id) { var e = document.getElementById(id); if (e) e.value = ''; },
    setInputFocusByBtn: function (ms) { a.bfCt.setElFocus('.tln-wrp .header .form-group > input', ms); },
    regRangeClose: function () { var r = document.querySelector('[name=ipopc]'); if (r) r.addEventListener('change', a.bfCt.closeDDown); },
    closeDDown: function () { var e = document.getElementById('dd-opc'); if (e) dd(e).hide(); },
    showEdDropUp: function () {
      var e = document.getElementById('ipctn');
      window.event.stopPropagation();
      if (e) { e.focus(); dd(e).show(); }
    },
    togglePopRight: function () {
      var p = document.querySelector('.pop-ct'), on = p && p.classList.toggle('pr');
      document.getElementById('tl-drp').classList.toggle('d-none', !on);
    },
    closeTlnPopRight: function () {
      var p = document.querySelector('.pop-ct'), d = document.getElementById('tl-drp');
      if (p) p.classList.remove('pr');
      if (d) d.classList.add('d-none');
    }
  });
})();

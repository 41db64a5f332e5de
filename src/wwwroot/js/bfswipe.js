// Photo strip (.tmb-swiper), image viewer (.vw-swiper), new photo crop (DlgAddImg) and the area header swiper (BFFlae).
window.bfswipe = {
    tmb: null, vw: null, dn: null, sel: false, thumbs: [], img: null, fin: null, thb: null, fw: 0, fh: 0,

    slide(t) {
        const d = document.createElement('div'), i = new Image();
        d.className = 'swiper-slide';
        d.dataset.id = t.id;
        i.src = t.imgThumb;
        d.append(i);
        return d;
    },
    // thumbs: WebThumb list, newest first; ref: the Index page; sid: tree id, "" or null
    InitSwiper(thumbs, ref, sid) {
        const s = this, el = document.querySelector('.tmb-swiper');
        s.dn = ref;
        s.thumbs = thumbs;
        s.tmb?.destroy();
        el.classList.toggle('tsel', !!sid);
        el.querySelector('.swiper-wrapper').replaceChildren(...thumbs.map(t => s.slide(t)));
        s.tmb = new Swiper(el, { slidesPerView: 'auto', spaceBetween: 4, freeMode: true, on: { click: sw => s.onTmb(sw) } });
    },
    // in selection mode a click marks a thumb for deletion, otherwise it opens the viewer
    onTmb(sw) {
        const s = this, d = sw.clickedSlide;
        if (!d) return;
        if (s.sel) {
            d.classList.toggle('sel');
            document.getElementById('tmb-del')?.classList.toggle('disabled', !sw.el.querySelector('.sel'));
            return;
        }
        const el = document.querySelector('.vw-swiper');
        bfmap.ToggleContentView('bfimgvw');
        s.vw?.destroy();
        el.querySelector('.swiper-wrapper').replaceChildren(...s.thumbs.map(t => s.slide(t)));
        s.vw = new Swiper(el, {
            initialSlide: sw.clickedIndex,
            navigation: { prevEl: document.querySelector('.vw-nav-btn .swiper-button-prev'), nextEl: document.querySelector('.vw-nav-btn .swiper-button-next') },
            on: { slideChange: v => s.load(v) }
        });
        s.load(s.vw);
    },
    // asks .NET for the full image of a viewer slide; it answers with OnLazyReturnLoaded
    load(v) {
        const d = v.slides[v.activeIndex];
        if (d && !d.dataset.ld) {
            d.dataset.ld = 1;
            this.dn.invokeMethodAsync('GetImage', d.dataset.id, v.activeIndex);
        }
    },
    OnLazyReturnLoaded(ix, url) {
        const d = this.vw?.slides[ix];
        if (!d) return;
        if (url) d.querySelector('img').src = url;
        else delete d.dataset.ld;
    },
    ToggleSwpBtn() {
        const s = this;
        s.sel = document.querySelector('.swpct').classList.toggle('show');
        if (!s.sel) {
            s.tmb?.el.querySelectorAll('.sel').forEach(d => d.classList.remove('sel'));
            document.getElementById('tmb-del')?.classList.add('disabled');
        }
    },
    OnThumbDelete() {
        const s = this, ds = [...s.tmb.el.querySelectorAll('.swiper-slide.sel')], ids = ds.map(d => d.dataset.id);
        s.tmb.removeSlide(ds.map(d => s.tmb.slides.indexOf(d)));
        s.thumbs = s.thumbs.filter(t => !ids.includes(t.id));
        document.getElementById('tmb-del')?.classList.add('disabled');
        s.dn.invokeMethodAsync('OnSwpThumbsDelete', ids);
    },
    AddSlide(t) {
        this.thumbs.unshift(t);
        this.tmb.prependSlide(this.slide(t));
    },
    // pixel size, date and byte size of the file chosen in #ipSwpImg; -1 sizes when it cannot be read
    ImgPreCheck() {
        const s = this, f = document.getElementById('ipSwpImg').files[0], i = new Image();
        const r = (x, y) => s.dn.invokeMethodAsync('OnImgPreCheckReturn', x, y, f ? new Date(f.lastModified) : null, f ? f.size : null);
        if (!f) return r(-1, -1);
        i.onload = () => r(i.naturalWidth, i.naturalHeight);
        i.onerror = () => r(-1, -1);
        i.src = URL.createObjectURL(f);
        s.img = i;
    },
    draw(x, y, w, h, tw, th, q) {
        const c = document.createElement('canvas');
        c.width = tw;
        c.height = th;
        c.getContext('2d').drawImage(this.img, x, y, w, h, 0, 0, tw, th);
        return c.toDataURL('image/webp', q);
    },
    // crops the checked image to 4:3 (3:4 upright) at 2200 x 1650 and makes a 320 x 240 thumbnail
    CurImgToCanvas() {
        const s = this, w = s.img.naturalWidth, h = s.img.naturalHeight, ls = w > h;
        const cw = Math.min(w, h * (ls ? 4 / 3 : 3 / 4)), ch = cw * (ls ? 3 / 4 : 4 / 3), x = (w - cw) / 2, y = (h - ch) / 2;
        s.fw = ls ? 2200 : 1650;
        s.fh = ls ? 1650 : 2200;
        s.fin = s.draw(x, y, cw, ch, s.fw, s.fh, 0.85);
        s.thb = s.draw(x, y, cw, ch, ls ? 320 : 240, ls ? 240 : 320, 0.8);
        document.getElementById('tmbimg').src = s.thb;
        document.getElementById('imgNew').src = s.fin;
    },
    GetImgProps() { const f = this.fin; return f ? [this.fw, this.fh, Math.round((f.length - f.indexOf(',') - 1) * 3 / 4)] : []; },
    GetFinalImg() { return this.fin; },
    GetThumbImg() { return this.thb; },
    // area header cards in BFFlae: the nav buttons show only when the cards overflow
    RefreshFlHdSwiper() {
        const el = document.querySelector('.bffl .cmdat-hd .swiper');
        if (!el) return;
        const nav = f => el.parentElement.querySelectorAll('.swp-nav').forEach(b => b.classList.toggle('show', f));
        if (el.swiper) { el.swiper.update(); return nav(!el.swiper.isLocked); }
        new Swiper(el, {
            breakpointsBase: 'container',
            breakpoints: { 0: { slidesPerView: 1 }, 500: { slidesPerView: 2 }, 760: { slidesPerView: 3 }, 1000: { slidesPerView: 4 } },
            on: { init: sw => nav(!sw.isLocked), lock: () => nav(false), unlock: () => nav(true) }
        });
    },
    DisposeMn() {
        this.tmb?.destroy();
        this.vw?.destroy();
        this.tmb = this.vw = this.dn = null;
    }
};

// Stand-in for Cropper.Blazor: rectangle selection on an image and cropping through a canvas.
export function init(img) {
    const area = img.parentElement;
    const box = document.createElement('div');
    box.style.cssText = 'position:absolute;border:2px dashed #0d6efd;background:rgba(13,110,253,.15);pointer-events:none;display:none';
    area.appendChild(box);
    area.style.touchAction = 'none';
    img._sel = null;
    let start = null;
    const point = e => {
        const r = img.getBoundingClientRect();
        return { x: Math.min(Math.max(e.clientX - r.left, 0), r.width), y: Math.min(Math.max(e.clientY - r.top, 0), r.height) };
    };
    const draw = () => {
        const s = img._sel;
        box.style.display = s ? 'block' : 'none';
        if (s) Object.assign(box.style, { left: s.x + 'px', top: s.y + 'px', width: s.w + 'px', height: s.h + 'px' });
    };
    area.addEventListener('pointerdown', e => {
        if (!img.naturalWidth) return;
        start = point(e);
        area.setPointerCapture(e.pointerId);
        e.preventDefault();
    });
    area.addEventListener('pointermove', e => {
        if (!start) return;
        const p = point(e);
        img._sel = { x: Math.min(p.x, start.x), y: Math.min(p.y, start.y), w: Math.abs(p.x - start.x), h: Math.abs(p.y - start.y), dw: img.clientWidth };
        draw();
    });
    area.addEventListener('pointerup', () => {
        if (!start) return;
        start = null;
        if (img._sel && (img._sel.w < 5 || img._sel.h < 5)) img._sel = null;
        draw();
    });
    img.addEventListener('load', () => { img._sel = null; draw(); });
}

export function crop(img, maxWidth, maxHeight, type, quality) {
    if (!img.src || !img.naturalWidth) throw new Error('No image to crop');
    const s = img._sel, k = s ? img.naturalWidth / s.dw : 1;
    const [sx, sy, sw, sh] = s ? [s.x * k, s.y * k, s.w * k, s.h * k] : [0, 0, img.naturalWidth, img.naturalHeight];
    const scale = Math.min(1, (maxWidth || sw) / sw, (maxHeight || sh) / sh);
    const canvas = document.createElement('canvas');
    canvas.width = Math.max(1, Math.round(sw * scale));
    canvas.height = Math.max(1, Math.round(sh * scale));
    const ctx = canvas.getContext('2d');
    ctx.imageSmoothingQuality = quality || 'high';
    ctx.drawImage(img, sx, sy, sw, sh, 0, 0, canvas.width, canvas.height);
    return canvas.toDataURL(type || 'image/png');
}

#!/usr/bin/env bash
# Makes the CryptoFile plugin's embedded resources, which are not in the repository: the wizard start
# page logo (StartPage pictLogo.Image), the wizard window icon ($this.Icon of SyncPlugin's WizardWindow, linked
# into CryptoFile) and SyncPlugin's Properties.Resources.greenIcon. Drawn images (green gradient, white text).
set -euo pipefail
cd "$(dirname "$0")"
t=$(mktemp -d); trap 'rm -rf "$t"' EXIT
cat > "$t/gen.cs" <<'EOF'
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Resources;
class G {
  static Bitmap Logo(int w, int h, string text, float size) {
    var b = new Bitmap(w, h);
    using (var g = Graphics.FromImage(b)) {
      g.SmoothingMode = SmoothingMode.AntiAlias;
      using (var br = new LinearGradientBrush(new Rectangle(0, 0, w, h), Color.FromArgb(0, 120, 60), Color.FromArgb(150, 220, 120), 90f))
        g.FillRectangle(br, 0, 0, w, h);
      using (var f = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold))
      using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        g.DrawString(text, f, Brushes.White, new RectangleF(0, 0, w, h), sf);
    }
    return b;
  }
  static void Main(string[] a) {
    using (var w = new ResourceWriter(a[0])) w.AddResource("pictLogo.Image", Logo(150, 320, "Crypto+DE", 16));
    var icon = Logo(32, 32, "C", 14);
    using (var w = new ResourceWriter(a[1])) w.AddResource("$this.Icon", Icon.FromHandle(icon.GetHicon()));
    using (var w = new ResourceWriter(a[2])) w.AddResource("greenIcon", icon);
  }
}
EOF
mcs "$t/gen.cs" -r:System.Drawing -out:"$t/gen.exe"
mono "$t/gen.exe" StartPage.resources WizardWindow.resources Resources.resources

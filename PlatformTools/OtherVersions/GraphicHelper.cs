using System;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>
    /// Методы для ускорения GDI
    /// </summary>
    public static class GraphicHelper
    {
        /// <summary>
        /// Манипулятор для SetPixel
        /// </summary>
        public sealed class PixelHandle : IDisposable
        {
            /// <summary>
            /// hdc is valid only while owner is not null. Release clears owner, so further Release
            /// or Dispose calls do nothing.
            /// </summary>
            internal IntPtr hdc;
            internal Graphics owner;

            /// <summary>
            /// Освобождает ресурсы манипулятора
            /// </summary>
            public void Release()
            {
                if (owner == null)
                    return;
                // While an HDC obtained by GetHdc is held, GDI+ drawing calls on the owning
                // Graphics fail, so release the handle before drawing by other means.
                owner.ReleaseHdc(hdc);
                owner = null;
            }

            void IDisposable.Dispose()
            {
                Release();
            }
        }

        /// <summary>
        /// Устанавливает пиксел. Требует сохранять манипулятор между вызовами метода
        /// </summary>
        /// <param name="_this">Объект</param>
        /// <param name="handle">Манипулятор (при вызове должен быть null или результатом предыдущего вызова)</param>
        /// <param name="x">Координата центра пиксела по горизонтали</param>
        /// <param name="y">Координата центра пиксела по вертикали</param>
        /// <param name="colorRef">Значения цвета</param>
        public static void SetPixel(this Graphics _this, ref PixelHandle handle, int x, int y, uint colorRef)
        {
            // A handle taken from another Graphics is released first. Keeping it would write to
            // the wrong device context and leave that Graphics locked.
            if (handle != null && handle.owner != _this)
            {
                handle.Release();
                handle = null;
            }
            // Reusing the handle avoids a GetHdc and ReleaseHdc pair for every pixel.
            if (handle == null)
                handle = new PixelHandle() { hdc = _this.GetHdc(), owner = _this };
            NativeMethods.SetPixel(handle.hdc, x, y, colorRef);
        }

        /// <summary>
        /// Возвращает цвет в формате, принимаемом GDI32
        /// </summary>
        /// <param name="color">Цвет</param>
        /// <returns>Код цвета</returns>
        public static uint ColorToColorRef(Color color)
        {
            // Packs the colour as 0x00BBGGRR. For example, R=0x12, G=0x34, B=0x56 gives
            // 0x00563412. Alpha is dropped.
            return (uint)color.B << 16 | ((uint)color.G << 8) | color.R;
        }

        /// <summary>
        /// Создает смешанный цвет
        /// </summary>
        /// <param name="sourceColor">Исходный цвет</param>
        /// <param name="destColor">Конечный цвет</param>
        /// <param name="precent">Процент</param>
        /// <returns>Результат</returns>
        public static Color ShiftColor(Color sourceColor, Color destColor, int precent)
        {
            if (precent < 0 || precent > 100)
                throw new ArgumentOutOfRangeException("precent");

            int[] src = new int[] { sourceColor.R, sourceColor.G, sourceColor.B };
            int[] dst = new int[] { destColor.R, destColor.G, destColor.B };

            // The step is truncated toward zero, so each channel stays between the two inputs. R
            // going from 200 to 100 at 50% gives 200 + (-50) = 150. A percent of 0 returns the
            // source and 100 returns the destination.
            for (int i = 0; i < 3; i++)
                src[i] += (int)((dst[i] - src[i])*(precent/100f));
            
            // The result is always opaque, because the alpha of the inputs is not used.
            return Color.FromArgb(src[0], src[1], src[2]);
        }

        /// <summary>
        /// Создает цвет от переводом из модели HSV в модель RGB
        /// </summary>
        /// <param name="h">Цветовой тон в градусах</param>
        /// <param name="s">Насыщенность (от 0 до 1)</param>
        /// <param name="v">Яркость (от 0 до 1)</param>
        /// <returns>Цвет</returns>
        public static Color HsvToColor(double h, double s, double v)
        {
            // Wraps the hue into [0, 360): -30 becomes 330, and 725 becomes 5.
            while (h < 0)
            {
                h += 360;
            };
            while (h >= 360)
            {
                h -= 360;
            };

            double r, g, b;

            if (v <= 0)
            {
                r = g = b = 0;
            }
            else if (s <= 0)
            {
                r = g = b = v;
            }
            else
            {
                // There are six sectors of 60 degrees. i picks the sector and f is the position
                // within it. For h=90, s=1, v=1 this gives i=1 and f=0.5, so r=0.5, g=1, b=0,
                // which is (127, 255, 0).
                double hf = h/60.0;
                int i = (int) Math.Floor(hf);
                double f = hf - i;
                double pv = v*(1 - s);
                double qv = v*(1 - s*f);
                double tv = v*(1 - s*(1 - f));
                switch (i)
                {
                    case 0:
                        r = v;
                        g = tv;
                        b = pv;
                        break;
                    case 1:
                        r = qv;
                        g = v;
                        b = pv;
                        break;
                    case 2:
                        r = pv;
                        g = v;
                        b = tv;
                        break;
                    case 3:
                        r = pv;
                        g = qv;
                        b = v;
                        break;
                    case 4:
                        r = tv;
                        g = pv;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = pv;
                        b = qv;
                        break;
                    // Cases 6 and -1 repeat sectors 0 and 5, the neighbours across the 0/360 wrap.
                    case 6:
                        r = v;
                        g = tv;
                        b = pv;
                        break;
                    case -1:
                        r = v;
                        g = pv;
                        b = qv;
                        break;
                    default:
                        r = g = b = v;
                        break;
                }
            }

            // Clamps each channel to 0..255, so values of s or v outside 0..1 cannot make FromArgb
            // throw.
            Func<int, int> toByte = xx =>
            {
                if (xx < 0)
                    return 0;
                else if (xx > 0xFF)
                    return 0xFF;
                else
                    return xx;
            };

            // Channels are truncated, not rounded, so 0.5 becomes 127.
            return Color.FromArgb(toByte((int)(r * 255.0)), toByte((int)(g * 255.0)), toByte((int)(b * 255.0)));
        }
    }
}

/*
 * Wraps a 1-bit-per-pixel GDI+ bitmap with direct pointer access to its packed pixels, and adds
 * 3×3 binary erosion, dilation, opening and closing plus a bounding-box scan. Pixel access works
 * only between Lock and Unlock: Lock pins the bits and stores the scan pointer in pixels, and
 * Unlock clears it. The bit methods, Clear, the border methods and CalcBoundingBox all expect that
 * locked state. Morph_Ones locks and unlocks on its own, so it must be entered unlocked. A
 * morphology pass writes into a fresh bitmap, then adopts its Bitmap and disposes the old one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;


namespace Snakes.ImageHandling
{
  public partial class BinaryBitmap : IDisposable
  {
    /// <summary>
    /// Owned and disposed by this instance; Morph_Ones replaces it with each pass's result.
    /// </summary>
    private Bitmap bitmap;
    private Rectangle foreGroundRectangle;
    private BitmapData binaryBitmapData;
    private int internalWidthBits;
    /// <summary>
    /// Null except between Lock and Unlock; the bit methods index through it with no range or null
    /// check.
    /// </summary>
    private unsafe byte* pixels;

    public Bitmap Bmp { get { return bitmap; } }
    public unsafe byte* Data
    {
      // Reads Scan0 of the last LockBits call, which is valid only while locked; after Unlock it
      // still returns that stale address.
      get { byte* result = (byte*)binaryBitmapData.Scan0.ToPointer(); GC.KeepAlive(this); return result; }
    }
    public int Stride { get { int result = binaryBitmapData.Stride; GC.KeepAlive(this); return result; } }
    /// <summary>
    /// Starts as the whole bitmap and changes only in CalcBoundingBox.
    /// </summary>
    public Rectangle ForeGroundRectangle { get { return foreGroundRectangle; } }


    public unsafe BinaryBitmap(int width, int height)
    {
      bitmap = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
      foreGroundRectangle = Rectangle.FromLTRB(0, 0, width, height);

      // Precedence gives (width + 31) & ~31: width 50 gives 64 bits, matching the 4-byte-aligned
      // 8-byte stride GDI+ uses for a 1bpp row, so the bit index y * 64 + x lands in the right
      // byte.
      internalWidthBits = width + 31 & ~31;
    }

    private void ReleaseBitmap()
    {
      if(bitmap != null)
        bitmap.Dispose();
      GC.KeepAlive(this);
    }

    public unsafe void Lock()
    {
      Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
      // Locks the whole image in its own 1bpp format; GDI+ rejects a second LockBits before
      // UnlockBits.
      binaryBitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
      pixels = Data;
    }

    public unsafe void Unlock()
    {
      bitmap.UnlockBits(binaryBitmapData);
      pixels = null;
    }

    private unsafe void DetermineBytePositionAndMask(int x, int y, byte** bytePtr, byte* mask)
    {
      // Splits the bit index into byte pos >> 3 and an MSB-first mask, returned through the two
      // pointers.
      int pos = internalWidthBits * y + x;
      *bytePtr = pixels + (pos >> 3);
      *mask = (byte)(128 >> (pos & 7));
    }

    public bool IsPositionValid(int x, int y)
    {
      bool valid = x >= 0 && x < bitmap.Width && y >= 0 && y < bitmap.Height;
      GC.KeepAlive(this);
      return valid;
    }

    public unsafe bool CheckBit(int x, int y)
    {
      // Width 50, x = 10, y = 1: pos = 74, byte 9, mask 128 >> 2 = 32. Callers needing a range
      // check use IsPositionValid.
      int pos = internalWidthBits * y + x;
      return (pixels[pos >> 3] & 128 >> (pos & 7)) != 0;
    }

    public unsafe void SetBit(int x, int y)
    {
      int pos = internalWidthBits * y + x;
      byte* pixelPtr = pixels + (pos >> 3);
      *pixelPtr = (byte)(128 >> (pos & 7) | *pixelPtr);
    }

    public unsafe void ResetBit(int x, int y)
    {
      // The complement of the mask keeps the other seven bits; Set ORs and Toggle XORs the same
      // mask.
      int pos = internalWidthBits * y + x;
      byte* pixelPtr = pixels + (pos >> 3);
      *pixelPtr = (byte)(~(128 >> (pos & 7)) & *pixelPtr);
    }

    public unsafe void ToggleBit(int x, int y)
    {
      int pos = internalWidthBits * y + x;
      byte* pixelPtr = pixels + (pos >> 3);
      *pixelPtr = (byte)(128 >> (pos & 7) ^ *pixelPtr);
    }

    /// <summary>
    /// Sets every pixel of the locked data to the value, row padding included: 0 clears every bit,
    /// 1 sets every bit.
    /// </summary>
    public unsafe void Clear(int value)
    {
      // Any nonzero value, for example 7, counts as 1 and fills 255.
      byte fill = (byte)(value == 0 ? 0 : 255);
      int count = binaryBitmapData.Stride * bitmap.Height;
      GC.KeepAlive(this);

      for(int i = 0; i < count; ++i)
        pixels[i] = fill;
    }


    /// <summary>
    /// Needs the locked state; corners are written twice, and a width or height of 1 makes both
    /// sides the same line.
    /// </summary>
    public void SetBorderBits()
    {
      int lineNum, x;
      int width = bitmap.Width;
      int height = bitmap.Height;

      for(lineNum = 0; lineNum < height; ++lineNum)
      {
        SetBit(0, lineNum);
        SetBit(width - 1, lineNum);
      }
      for(x = 0; x < width; ++x)
      {
        SetBit(x, 0);
        SetBit(x, height - 1);
      }
    }

    public void ResetBorderBits()
    {
      int lineNum, x;
      int width = bitmap.Width;
      int height = bitmap.Height;

      for(lineNum = 0; lineNum < height; ++lineNum)
      {
        ResetBit(0, lineNum);
        ResetBit(width - 1, lineNum);
      }
      for(x = 0; x < width; ++x)
      {
        ResetBit(x, 0);
        ResetBit(x, height - 1);
      }
    }

    public unsafe void CalcBoundingBox()
    {
      int leftMost, rightMost, upMost, bottomMost, lineNum, x, stride, height;

      height = bitmap.Height;
      stride = binaryBitmapData.Stride;
      GC.KeepAlive(this);

      // The start values are inverted so the first nonzero byte sets all four. With no nonzero
      // byte, height 20 and stride 8 give left 7, top 19, right 2, bottom 2, a rectangle of
      // negative size.
      leftMost = stride;
      rightMost = 0;
      upMost = height;
      bottomMost = 0;

      byte* linePtr = pixels;
      for(lineNum = 0; lineNum < height; ++lineNum, linePtr += stride)
      {
        // Columns here are bytes, not pixels, so left and right come out as byte indices of 8
        // pixels each, while top and bottom are rows; padding bytes are scanned too.
        for(x = 0; x < stride; ++x)
        {
          if(linePtr[x] != 0)
          {
            leftMost = (x >= leftMost ? leftMost : x);
            rightMost = (x >= rightMost ? x : rightMost);
            bottomMost = (lineNum >= bottomMost ? lineNum : bottomMost);
            upMost = (lineNum >= upMost ? upMost : lineNum);
          }
        }
      }

      // Only byte 2 of row 5 set, height 20, stride 8: this gives left 1, top 4, right 4, bottom
      // 7, one unit of margin clamped to 0, stride and height.
      rightMost += 1;
      bottomMost += 1;
      int bottom = (bottomMost + 1 >= height ? height : bottomMost + 1);
      int right = (rightMost + 1 >= stride ? stride : rightMost + 1);
      int top = upMost - 1;
      if(top < 0)
        top = 0;
      int left = leftMost - 1;
      if(left < 0)
        left = 0;

      foreGroundRectangle = Rectangle.FromLTRB(left, top, right, bottom);
      GC.KeepAlive(this);
    }


    public unsafe void Erode_Ones()
    {
      // An output bit is set only when all nine pixels of its 3×3 neighbourhood are set.
      Morph_Ones(Erode_Ones_First, Erode_Ones_Inner, Erode_Ones_Last);
    }

    public unsafe void Dilate_Ones()
    {
      // Each set input pixel sets its whole 3×3 neighbourhood in the output.
      Morph_Ones(Dilate_Ones_First, Dilate_Ones_Inner, Dilate_Ones_Last);
    }

    public void Closing_Ones()
    {
      Dilate_Ones();
      Erode_Ones();
    }

    public void Opening_Ones()
    {
      Erode_Ones();
      Dilate_Ones();
    }


    private unsafe void Morph_Ones(Morph_Func_Border_Delegate MorphFirst,
                                   Morph_Func_Inner_Delegate MorphInner,
                                   Morph_Func_Border_Delegate MorphLast)
    {
      int remainderBits, width, height, stride, widthBytes, widthBits;
      BinaryBitmap resultBinaryBitmap;
      byte* outputPtr;
      byte* inputPtr;

      Lock();

      width = bitmap.Width;
      height = bitmap.Height;
      stride = binaryBitmapData.Stride;
      GC.KeepAlive(this);

      widthBits = internalWidthBits;
      widthBytes = width >> 3;
      // Precedence gives (width - widthBits) & 7, which equals width & 7 because widthBits is a
      // multiple of 32: width 50 gives (50 - 64) & 7 = 2, with widthBytes 6.
      remainderBits = width - widthBits & 7;

      resultBinaryBitmap = new BinaryBitmap(width, height);
      resultBinaryBitmap.Lock();
      // The result starts at zero and only receives OR writes. Column 0, column width - 1 and rows
      // 0 and height - 1 are never centres, so erosion leaves them 0.
      resultBinaryBitmap.Clear(0);

      for(int y = 1; y < height - 1; ++y)
      {
        int inputOffset = stride * y;

        inputPtr = Data + inputOffset;
        outputPtr = resultBinaryBitmap.Data + resultBinaryBitmap.Stride * y;
        // Byte 0 does bits 1 to 6 (end 7 is exclusive) and bit 7, which needs byte 1; bit 0 is
        // column 0.
        MorphInner(inputPtr, outputPtr, stride, 1, 7);
        MorphLast(inputPtr, outputPtr, stride);

        // Middle bytes get all eight bits. The row split expects widthBytes of at least 2, a width
        // of 16 or more.
        for(int k = widthBytes - 2; k > 0; --k)
        {
          inputPtr = inputPtr + 1;
          outputPtr = outputPtr + 1;
          MorphFirst(inputPtr, outputPtr, stride);
          MorphInner(inputPtr, outputPtr, stride, 1, 7);
          MorphLast(inputPtr, outputPtr, stride);
        }

        inputPtr = inputPtr + 1;
        outputPtr = outputPtr + 1;
        MorphFirst(inputPtr, outputPtr, stride);
        MorphInner(inputPtr, outputPtr, stride, 1, 7);

        // Column width - 1 is never a centre. For width 50 (case 2), Last covers x = 47 in byte 5
        // and First covers x = 48 in byte 6. Case 0 skips Last because bit 7 is the border, and
        // the default case does bits 0 to remainderBits - 2 of the partial byte.
        switch(remainderBits)
        {
          case 0:
            break;
          case 1:
            MorphLast(inputPtr, outputPtr, stride);
            break;
          case 2:
            MorphLast(inputPtr, outputPtr, stride);
            MorphFirst(inputPtr + 1, outputPtr + 1, stride);
            break;
          default:
            MorphLast(inputPtr, outputPtr, stride);
            inputPtr = inputPtr + 1;
            outputPtr = outputPtr + 1;
            MorphFirst(inputPtr, outputPtr, stride);
            MorphInner(inputPtr, outputPtr, stride, 1, remainderBits - 1);
            break;
        }
      }

      Unlock();
      resultBinaryBitmap.Unlock();

      if(bitmap != null)
        bitmap.Dispose();

      // The size is unchanged, so internalWidthBits and foreGroundRectangle still fit the adopted
      // bitmap.
      bitmap = resultBinaryBitmap.bitmap;

      GC.KeepAlive(this);
    }


    private unsafe void Erode_Ones_First(byte* Im, byte* Om, int w)
    {
      byte* imUp = Im - w;

      // For bit 0, it tests the LSB of the previous byte and bits 0 and 1 (128|64) of this byte in
      // rows y-1, y and y+1; w is the stride.
      if((Im[w - 1] & imUp[-1] & Im[-1] & 1) != 0 &&
         (Im[w] & imUp[0] & Im[0] & (128 | 64)) == (128 | 64))
        *Om = (byte)(*Om | 128);
    }

    private unsafe void Erode_Ones_Inner(byte* Im, byte* Om, int w, int start, int end)
    {
      int i;
      byte mask;
      byte res = (byte)(Im[-w] & Im[w] & Im[0]);

      for(i = start; i < end; ++i)
      {
        // The mask spans bits i-1 to i+1: for i = 3, 224 >> 2 = 56, that is 32, 16 and 8. res
        // already ANDs the three rows.
        mask = (byte)((128 | 64 | 32) >> (i - 1));
        if((mask & res) == mask)
          *Om = (byte)(128 >> i | *Om);
      }
    }

    private unsafe void Erode_Ones_Last(byte* Im, byte* Om, int w)
    {
      byte* imUp = Im - w;

      if((Im[w] & imUp[0] & Im[0] & (2 | 1)) == (2 | 1) &&
         (Im[w + 1] & imUp[1] & Im[1] & 128) != 0)
        *Om = (byte)(*Om | 1);
    }

    private unsafe void Dilate_Ones_First(byte* Im, byte* Om, int w)
    {
      byte* omUp = Om - w;
      // It writes the LSB of the previous byte and bits 0 and 1 in output rows y-1 to y+1. Those
      // bytes are shared with neighbouring calls, so only OR is used.
      if((*Im & 128) != 0)
      {
        *(omUp - 1) = (byte)(omUp[-1] | 1);
        omUp[0] = (byte)(omUp[0] | (64 | 128));
        Om[-1] = (byte)(Om[-1] | 1);
        *Om = (byte)(*Om | (64 | 128));
        Om[w - 1] = (byte)(Om[w - 1] | 1);
        Om[w] = (byte)(Om[w] | (64 | 128));
      }
    }

    private unsafe void Dilate_Ones_Inner(byte* Im, byte* Om, int w, int start, int end)
    {
      int i;
      byte mask;
      byte* omUp = Om - w;

      for(i = start; i < end; ++i)
      {
        mask = (byte)((128 | 64 | 32) >> (i - 1));
        if(((128 >> i) & *Im) != 0)
        {
          *omUp = (byte)(*omUp | mask);
          *Om = (byte)(*Om | mask);
          Om[w] = (byte)(mask | Om[w]);
        }
      }
    }

    private unsafe void Dilate_Ones_Last(byte* Im, byte* Om, int w)
    {
      byte* omUp = Om - w;

      if((*Im & 1) != 0)
      {
        *omUp = (byte)(*omUp | (2 | 1));
        omUp[1] = (byte)(omUp[1] | 128);
        *Om = (byte)(*Om | (2 | 1));
        Om[1] = (byte)(Om[1] | 128);
        Om[w] = (byte)(Om[w] | (2 | 1));
        Om[w + 1] = (byte)(Om[w + 1] | 128);
      }
    }


    protected virtual void Dispose(bool disposing)
    {
      // Only the managed bitmap is released, and only on the Dispose() path.
      if(disposing)
        ReleaseBitmap();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }

    private unsafe delegate void Morph_Func_Inner_Delegate(byte* Im, byte* Om, int w, int start, int end);
    private unsafe delegate void Morph_Func_Border_Delegate(byte* Im, byte* Om, int w);
  }
}

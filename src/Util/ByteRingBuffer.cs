/*
 * Fixed-capacity circular byte queue: writes go in at writePos and reads come out at readPos, both
 * wrapping modulo the capacity, while currentSize counts the stored bytes. The array-based Write
 * checks free space for the whole block up front, but WriteByte silently drops a byte once the
 * buffer is full. ReadByte throws when the buffer is empty, and Read stops as soon as the buffer
 * runs dry.
 */
using System;

namespace TalleNia.Util
{
  public class ByteRingBuffer
  {
    private readonly byte[] buffer;

    // number of bytes in use
    private volatile int currentSize;

    /// <summary>
    /// Default capacity is 16384 bytes; the int constructor replaces it before the array is
    /// allocated.
    /// </summary>
    private readonly int bufferSize = 16384;


    private int writePos;

    private int readPos;

    public ByteRingBuffer()
    {
      this.buffer = new byte[this.bufferSize];
    }

    public ByteRingBuffer(int size)
    {
      this.bufferSize = size;
      this.buffer = new byte[this.bufferSize];
    }

    public void Write(byte[] inBuf, int start, int len)
    {
      // remaining empty space
      if (len <= this.bufferSize - this.currentSize) // safety check... don't overflow!
      {
        // The whole block is skipped rather than partly written when len exceeds the free space;
        // with 100 bytes free and len 101, nothing is written.
        for (var i = start; i < start + len; i++)
        {
          this.WriteByte(inBuf[i]);
        }
      }
    }

    public unsafe void Write(byte* buf, int len)
    {
        for (var i = 0; i < len; i++)
        {
            this.WriteByte(buf[i]);
        }
    }
    // this version reads up to a fixed length, as much as is currently stored
    // is not thread safe, make sure you are in a lock
    public int Read(byte[] buf, int start, int len)
    {
      var cnt = 0;
      var j = 0;
      // Throws before consuming anything if the destination cannot hold len bytes starting at
      // start.
      if (buf.Length < start + len)
      {
        throw new Exception("Buffer isn't large enough to support the length.");
      }
      while (this.currentSize > 0 && cnt < len)
      {
        buf[j++ + start] = this.ReadByte();
        cnt++;
      }
      return cnt;
    }

    public byte ReadByte()
    {
      var ret = (byte)0;
      if (this.currentSize != 0)
      {
        ret = this.buffer[this.readPos];
        // Wraps to 0 after the last slot; with the default size, readPos 16383 becomes 0.
        this.readPos = (this.readPos + 1) % this.bufferSize;
        this.currentSize--;
      }
      else
      {
        throw new Exception("Buffer Empty");
      }
      return ret;
    }
    public void WriteByte(byte val)
    {
      if (!this.IsFull)
      {
        this.buffer[this.writePos] = val;
        this.writePos = (this.writePos + 1) % bufferSize;
        this.currentSize++;
      }
    }
    public bool IsFull
    {
      get { return this.currentSize == this.bufferSize; }
    }

    public int Size
    {
      get { return this.currentSize; }
    }
  }
}

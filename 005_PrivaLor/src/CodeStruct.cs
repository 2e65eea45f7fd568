/*
 * Holds one received frame: its key, a three-byte tag address, the content, a raw copy and its
 * arrival time in milliseconds. setValue reads these from fixed offsets of a raw array. The
 * getValue overloads find a frame by key, or by key and tag, and two of them consume the match by
 * zeroing Key and RecvTime.
 */
using System;
using System.Windows.Controls;

public class CodeStruct
{
    public byte[] TagAddr = new byte[3];
    public byte[] Content = new byte[256];
    public int Key;
    public int Length;
    /// <summary>
    /// Ticks are 100 ns each, so dividing by 10000 gives milliseconds.
    /// </summary>
    public long RecvTime = DateTime.Now.Ticks / 10000;

    public byte[] Data = new byte[268];

    public byte[] ErrAddr = new byte[3];
    public int ErrKey;

    private CallBackInterFace callback;

    public CodeStruct()
    {
    }
    public CodeStruct(byte[] data)
    {
        this.setValue(data);
    }
    public CodeStruct(int key, byte[] enumber, long StartTime, byte[] content)
    {
        this.Key = key;
        this.TagAddr = enumber;

        if (content != null)
        {
            this.Length = content.Length;
            this.Content = content;
        }

        this.RecvTime = StartTime;
    }
    public void setValue(byte[] b)
    {
        try
        {
            this.RecvTime = DateTime.Now.Ticks / 10000;

            this.Key = b[3] & 0xff;
            // Only the low seven bits of byte 2 give the length, so it ranges from 0 to 127: 0x85
            // gives 5, and the content is then bytes 11 to 15.
            this.Length = b[2] & 0x7f;

            Array.Copy(b, 7, this.TagAddr, 0, this.TagAddr.Length);
            this.Content = new byte[this.Length];
            Array.Copy(b, 11, this.Content, 0, this.Content.Length);
            this.Data = new byte[b.Length];
            Array.Copy(b, 0, this.Data, 0, b.Length);
        }
        catch (Exception)
        {
            // An array too short for these offsets makes Array.Copy throw, which leaves key 0 and
            // a null Data.
            this.Key = 0;
            this.Data = null;
        }
    }
    public CodeStruct getValue(int key, byte[] enumber, long StartTime)
    {
        // Matches only a frame received strictly after StartTime whose key and all three tag bytes
        // are equal.
        if (StartTime < this.RecvTime)
        {
            if (key == this.Key && enumber[0] == this.TagAddr[0] && enumber[1] == this.TagAddr[1] && enumber[2] == this.TagAddr[2])
            {
                return this;
            }
        }
        return null;
    }
    public CodeStruct getValue(int key, long StartTime)
    {
        CodeStruct code = null;
        if (key == this.Key)
        {
            code = this;
            this.RecvTime = 0;
            this.Key = 0;
            return code;
        }
        return code;
    }
    public CodeStruct getValue(int key, byte[] enumber, long StartTime, CallBackInterFace callback)
    {
        CodeStruct code = null;
        this.regCallBack(callback);
        if (key == this.Key && enumber[0] == this.TagAddr[0] && enumber[1] == this.TagAddr[1] && enumber[2] == this.TagAddr[2])
        {
            code = this;
            this.RecvTime = 0;
            this.Key = 0;
            return code;
        }
        return code;
    }

    public void regCallBack(CallBackInterFace callback)
    {
        this.callback = callback;
    }
}

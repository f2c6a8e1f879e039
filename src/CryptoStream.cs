/*
 * Wraps a FileStream so that each byte written has the next key byte added modulo 256 and each
 * byte read has it subtracted, cycling through encode_pw. _offset tracks the key index and is
 * realigned to position mod key length on Seek and Position set, so reads line up with writes only
 * when both start at the same file position.
 */
namespace SolmeMex;

using System;
using System.Security.Cryptography;
using System.IO;

class CryptoStream : System.IO.Stream, IDisposable
{
    /// <summary>
    /// Underlying file; every Stream member delegates to it, and it is null after disposal.
    /// </summary>
    private FileStream _sReader;
    /// <summary>
    /// Key index for the next byte; it must equal the file position mod encode_pw.Length for
    /// decoding to match.
    /// </summary>
    private int _offset;
    // placeholder: replace with the real encoding key
    private static byte[] encode_pw = { 0x00 };

    /// <summary>
    /// Write mode creates or truncates the file for read/write; otherwise an existing file is
    /// opened read-only. Open failures propagate to the caller.
    /// </summary>
    public CryptoStream(string file, bool write)
    {
        try
        {
            if (write)
            {
                _sReader = new FileStream(file, FileMode.Create, FileAccess.ReadWrite);
            }
            else
            {
                _sReader = new FileStream(file, FileMode.Open, FileAccess.Read);
            }
        }
        catch
        {
            _sReader = null;
            throw;
        }
        _offset = 0;
    }

    ~CryptoStream()
    {
        ((IDisposable)this).Dispose();
    }

    /// <summary>
    /// Closes the file, then runs Stream.Dispose, which reaches Dispose(bool); the null check there
    /// keeps the second close from running.
    /// </summary>
    void IDisposable.Dispose()
    {
        if (_sReader != null)
        {
            _sReader.Close();
            _sReader.Dispose();
            _sReader = null;
        }
        Dispose();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _sReader != null)
        {
            _sReader.Close();
            _sReader = null;
        }
        base.Dispose(disposing);
    }

    public override bool CanSeek
    {
        get { return _sReader.CanSeek; }
    }

    public override bool CanRead
    {
        get { return _sReader.CanRead; }
    }

    public override bool CanWrite
    {
        get { return _sReader.CanWrite; }
    }

    public override long Length
    {
        get { return _sReader.Length; }
    }

    public override long Position
    {
        get
        {
            return _sReader.Position;
        }
        set
        {
            _sReader.Position = value;
            // Realigns the key with the new position, e.g. key length 4 and position 10 give index
            // 2.
            _offset = (int)(value % encode_pw.Length);
        }
    }

    public override void Flush()
    {
        _sReader.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        long pos = _sReader.Seek(offset, origin);
        _offset = (int)(pos % encode_pw.Length);
        return pos;
    }

    public override void SetLength(long value)
    {
        _sReader.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int l_cnt = _sReader.Read(buffer, offset, count);

        for (int c = offset; c < (offset + l_cnt); c++)
        {
            // Adding 256 before subtracting keeps the value non-negative: byte 5 with key 10 gives
            // 251.
            buffer[c] = (byte)((buffer[c] + 256 - encode_pw[_offset]) % 256);
            _offset = (_offset + 1) % (encode_pw.Length);
        }
        return l_cnt;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // Encodes into a new array, so the caller's buffer is left unchanged.
        byte[] coded = new byte[count];
        for (int c = 0; c < count; c++)
        {
            coded[c] = (byte)((buffer[offset + c] + encode_pw[_offset]) % 256);
            _offset = (_offset + 1) % (encode_pw.Length);
        }
        _sReader.Write(coded, 0, count);

    }
}

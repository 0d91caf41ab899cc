using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Alvaza.IxvoTro
{
	/// <summary>
	/// Implements a write-only stream that write callls bypass file cache.
	/// </summary>
	public class DirectIOWriteStream: Stream,IDisposable
	{
		/// <summary>
		/// isOpen guards Close against running twice, including from the finalizer.
		/// </summary>
		private bool isOpen = false;
		/// <summary>
		/// bufWritten counts full 64K blocks already on disk, and bufPos is the fill level of the
		/// current block. For example, 3 blocks plus 100 bytes gives a Length of 196708.
		/// </summary>
		private int bufWritten = 0;
		private int bufPos = 0;
		private IntPtr bufAddress = System.IntPtr.Zero;
		private readonly bool _truncateOnClosing;
		private readonly string _filename;
		private IntPtr fileHandle ;
		/// <summary>
		/// When this is false, Flush does nothing and data is written only as full blocks fill and
		/// at Close.
		/// </summary>
		private bool obeyFlush = true;
		/// <summary>
		/// Unbuffered I/O needs sizes and offsets that are multiples of the sector size. 65536 is
		/// such a multiple for common sector sizes.
		/// </summary>
		private const int bufSize = 65536; // 64K allows this to work on any disk subsystem

		public static DirectIOWriteStream CreateWriteStream(string filename, bool TruncateOnClosing) 
		{		
			return new DirectIOWriteStream(filename, TruncateOnClosing);
		}


		public static DirectIOWriteStream CreateWriteStreamAppend(string filename, long endOfFile) 
		{		
			return new DirectIOWriteStream(filename,endOfFile);
		}

		/// <summary>
		/// Get the buffer size of the DirectIO stream
		/// </summary>
		public int BlockSize
		{
			get{ return bufSize;}
		}

		// turn off flush if doing lots of small writes. when it's turned off, data that
		// has already been written to the file will be written over as more data comes in.
		// close should only be used when flush is turned off.
		public bool ObeyFlush
		{
			get{ return obeyFlush;}
			set{ obeyFlush = value;}
		}
		

		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		// Stream overrides

		#region Stream overrides
		public override bool CanRead
		{
			get 
			{
				return false;
			}
			
		}

		public override bool CanWrite
		{
			get 
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get 
			{
				return false;
			}
		}
		
		public override long Length
		{
			get 
			{
				// bufWritten is the number of blocks that have been written
				// bufPos is the next writable location in the current buffer
				return bufPos + (long)bufWritten * bufSize;
			}
		}
		
		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}
		
		public override long Position
		{
			get 
			{
				return this.Length;
			}
			set 
			{
				throw new NotImplementedException();
			}
		}
   
		/// <summary>
		/// Seek not supported for this mode.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)			
		{
			throw new NotImplementedException();
		}
	
		/// <summary>
		/// Flushes remaining buffered data to disk and closes the stream
		/// </summary>
		public override void Close()
		{
			// The last block is always written at its full 64K, so the file can be longer than
			// Length until it is truncated.
			if(this.isOpen)
			{
				try
				{
					// Whatever is in the output buffer needs to be written out.
					this.WriteBuffer();
					// truncate the file to the appropriate length if written 
					// cannot expand to 3GB due to FILE_FLAG_NO_BUFFERING

					if(!Win32File.SetEndOfFile(this.fileHandle))
						throw new Exception();
                    // FILE_FLAG_NO_BUFFERING only allows sector-aligned positions, so trimming to an
                    // exact byte length needs a handle opened without that flag.
                    if (_truncateOnClosing)
				    {
                        // close the current handle
                        Win32File.CloseHandle(this.fileHandle);
                        // reopen the file with a normal mode so that we can set the file pointer far beyond 2G
                        this.fileHandle = Win32File.CreateFile(this._filename,
                                     Win32File.DesiredAccess.GENERIC_WRITE,
                                     Win32File.ShareMode.FILE_SHARE_READ,
                                     System.IntPtr.Zero,
                                     Win32File.CreationDisposition.OPEN_EXISTING,
                                     Win32File.FlagsAndAttributes.None,
                                     System.IntPtr.Zero);
            
                        // Length is split into the low and the high 32 bits of the position.
                        System.IntPtr moveToHigh = new System.IntPtr(Length >> 32);
                        uint result = Win32File.SetFilePointer(this.fileHandle, 
                            (int)Length, 
                            ref moveToHigh, 
                            Win32File.MoveMethod.FILE_BEGIN);
                        // SetFilePointer signals failure by returning 0xFFFFFFFF.
                        if(uint.MaxValue == result ) // -1 means an error
                        {
                            throw new Exception();
                        }

                        if(!Win32File.SetEndOfFile(this.fileHandle))
                            throw new Exception();
				    }
				}
				finally
				{
                    Win32File.CloseHandle(this.fileHandle);
				    // Size zero is required with MEM_RELEASE. It frees the whole region from
				    // VirtualAlloc.
				    Win32Alloc.VirtualFree(this.bufAddress, UIntPtr.Zero, Win32Alloc.AllocationType.MEM_RELEASE);
				    base.Close ();
				    isOpen = false;
				}
			}
		}
		
		/// <summary>
		/// Flushes remaining buffered data to disk
		/// </summary>
		public override void Flush()
		{
			if(obeyFlush)
			{

				// Writes the whole current block, padding included, then moves the pointer back to
				// the block start. The next full write then overwrites the same block with more
				// data.
				this.WriteBuffer();

                // Reset the file pointer.
                System.IntPtr moveToHigh = new System.IntPtr((long)this.bufWritten * bufSize >> 32);
                Win32File.SetFilePointer(this.fileHandle, 
                    (int)((long)this.bufWritten * bufSize),
                    ref moveToHigh,
                    Win32File.MoveMethod.FILE_BEGIN);
			}
		}

		/// <summary>
		/// Read not supported for this mode.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotImplementedException("Alvaza.IxvoTro.DirectIOWriteStream.Read");
		}
		
		/// <summary>
		/// Write data from the specified buffer to file
		/// </summary>
		public override void Write( byte[] inputBuffer, int offset, int count)
		{
			try
			{
				// internal file handling is in bufSize blocks
				int srcPos = offset;
				int bytesWrit = 0;
				while(bytesWrit < count)
				{
					int remaining = count - bytesWrit;
					// Each copy is limited to the space left in the 64K block. For example, with
					// bufPos at 65000 and count at 1000, 536 bytes go now and 464 go into the next
					// block.
					if(remaining > (bufSize - bufPos))
						remaining = bufSize - bufPos;
				
					// bufAddress + bufPos gives us the address where we can write, bufAddress
					// is the starting address
					IntPtr dest = (IntPtr)((long)this.bufAddress + this.bufPos);
					Marshal.Copy(inputBuffer, srcPos, 
						dest,
						remaining);
					this.bufPos += remaining;
					bytesWrit += remaining;
					srcPos += remaining;
					
					// is the buffer full yet (i.e. do we have 64K to write yet?)
					if(bufPos == bufSize)
					{
						// The file pointer advances by one block, so bufWritten must be
						// incremented to keep Length in step with the file.
						this.WriteBuffer();
						bufPos = 0;
						bufWritten++;
					}
				}
			}
			catch ( System.ArgumentOutOfRangeException e ) {
				System.Diagnostics.Trace.WriteLine("DirectIOWriteStream::Write() caught ArgumentOutOfRangeException : " + e.Message);
			}
		}

		#endregion
		
		
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		// IDispose implementation
        public void Dispose()
        {
            Dispose(true);    
            System.GC.SuppressFinalize(this);
        }
    
        protected virtual void Dispose(bool disposing)
        {
            if(disposing) 
			{
                // Free other state (managed objects).
            }
            if (isOpen)
				Close();
        }

        ~DirectIOWriteStream()
        {
            Dispose(false);
        }


		
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		// 

		private DirectIOWriteStream(string filename, bool TruncateOnClosing)	
		{
			this._truncateOnClosing = TruncateOnClosing;
			this._filename = filename;
			// CREATE_ALWAYS replaces any existing file. Others may read it while this stream
			// writes.
			this.fileHandle = Win32File.CreateFile(filename,
				Win32File.DesiredAccess.GENERIC_WRITE,
				Win32File.ShareMode.FILE_SHARE_READ,
				System.IntPtr.Zero,
				Win32File.CreationDisposition.CREATE_ALWAYS,
				Win32File.FlagsAndAttributes.FILE_FLAG_NO_BUFFERING,
				System.IntPtr.Zero);
		
			if(!this.HandleValid())
					throw new Exception("DirectIOWriteStream create failed filename " + filename);

			// VirtualAlloc returns page-aligned memory, which meets the buffer alignment that
			// unbuffered I/O requires.
			bufAddress = Win32Alloc.VirtualAlloc(
				System.IntPtr.Zero,					// NULL, say where to put buffer
				(System.UIntPtr)bufSize,			// size of buffer
				Win32Alloc.AllocationType.MEM_COMMIT,
				Win32Alloc.PageProtection.ReadWrite );

			isOpen = true;
		}

		private DirectIOWriteStream(string filename, long endOfFile)
		{
			_truncateOnClosing = false;
			_filename = filename;
			fileHandle = Win32File.CreateFile(
				filename,
				Win32File.DesiredAccess.GENERIC_WRITE|Win32File.DesiredAccess.GENERIC_READ,
				Win32File.ShareMode.FILE_SHARE_READ,
				System.IntPtr.Zero,
				Win32File.CreationDisposition.OPEN_EXISTING,
				Win32File.FlagsAndAttributes.FILE_FLAG_NO_BUFFERING,
				System.IntPtr.Zero);
		
			if(!this.HandleValid())
				throw new Exception("DirectIOWriteStream create failed filename " + filename);

			bufAddress = Win32Alloc.VirtualAlloc(
				System.IntPtr.Zero,					// NULL, say where to put buffer
				(System.UIntPtr)bufSize,			// size of buffer
				Win32Alloc.AllocationType.MEM_COMMIT,
				Win32Alloc.PageProtection.ReadWrite );
			// Splits the existing length into whole blocks and an offset. For example, endOfFile
			// 70000 gives block 1 and position 4464.
			bufWritten = (int)(endOfFile / bufSize);
			bufPos = (int)(endOfFile % bufSize);

			//
			// seek to the read position
			System.IntPtr moveToHigh = new System.IntPtr((long)bufWritten * bufSize >> 32);
			Win32File.SetFilePointer(this.fileHandle, 
				(int)((long)bufWritten * bufSize),
				ref moveToHigh,
				Win32File.MoveMethod.FILE_BEGIN);

			// read and re-buffer data (bufsize bytes), potential buffer overrun problem here
			uint readIn;
			// The partial last block is loaded into the buffer so that the first WriteBuffer
			// rewrites its existing bytes instead of zeroing them.
			Win32File.ReadFile(this.fileHandle,
				this.bufAddress,
				(uint)bufSize,
				out readIn, 
				System.IntPtr.Zero );
	
			// seek back to the original position (beginning of the buffer)
			moveToHigh = new System.IntPtr((long)bufWritten * bufSize >> 32);
			// The pointer returns to the block start, because that block is rewritten in full on
			// the next buffer write.
			Win32File.SetFilePointer(this.fileHandle, 
				(int)((long)bufWritten * bufSize),
				ref moveToHigh,
				Win32File.MoveMethod.FILE_BEGIN);

			isOpen = true;
		}

		private void WriteBuffer()
		{
			// Write Win32 synchronously
			uint sizeWrit; // unused
			// The full buffer size is always passed, which keeps every write sector-aligned as
			// unbuffered handles require.
			if(!Win32File.WriteFile(this.fileHandle, 
				this.bufAddress,
				// The total number of bytes written must be a multiple
				// of 512.
				(uint)bufSize,  // file buffer
				out sizeWrit, 
				System.IntPtr.Zero))
				throw new Exception("DirectIOWriteStream write failed filename " + _filename);
		}
		

		private bool HandleValid()
		{
			// CreateFile returns INVALID_HANDLE_VALUE (-1) on failure.
			return !(this.fileHandle.ToInt64() == (-1));
		}
	}
}

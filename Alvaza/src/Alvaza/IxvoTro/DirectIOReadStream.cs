using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvaza.IxvoTro
{
	/// <summary>
	/// Implements a read-only stream whose read calls bypass file cache.
	/// </summary>
	public class DirectIOReadStream: Stream,IDisposable
	{
		private bool isOpen;
		private readonly string _filename;
		private IntPtr fileHandle ;
		/// <summary>
		/// This is used when the caller gives no block size. Any other size must also be a sector
		/// multiple for unbuffered reads.
		/// </summary>
		public const int DefaultBlockSize = 1024*64;
		private readonly int bufSize; // 64K allows this to work on any disk subsystem

		private int bufCurrent;
		private int bufPos;
		private IntPtr bufAddress;
		private bool bufReady;
		/// <summary>
		/// The byte count from the last ReadFile. It is less than bufSize only for the final block
		/// of the file.
		/// </summary>
		private uint bufBytes;

		public static DirectIOReadStream CreateReadStream(string filename, FileShare fileShare) 
		{		
			return CreateReadStream(filename,fileShare, DefaultBlockSize);
		}

		public static DirectIOReadStream CreateReadStream(string filename, FileShare fileShare, int blockSize)
		{
			return new DirectIOReadStream(filename, fileShare,blockSize);
		}

		/// <summary>
		/// Gets the buffer size of the stream
		/// </summary>
		public int BlockSize
		{
			get{ return bufSize;}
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
				return true;
			}
			
		}

		public override bool CanWrite
		{
			get 
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get 
			{
				return true;
			}
		}
		
		public override long Length
		{
			get 
			{
				// fileSize is unsigned upper word unsigned fileSize
                System.IntPtr fileSizeHigh = new System.IntPtr(0);
                uint fileSizeLow = Win32File.GetFileSize(this.fileHandle, ref fileSizeHigh);
                // GetFileSize returns the low 32 bits, and the high 32 bits come back through the
                // reference argument.
                return fileSizeLow + fileSizeHigh.ToInt64() * 0x100000000L;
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
				return (long)bufCurrent * bufSize + bufPos;
			}
			set 
			{
				throw new NotImplementedException();
			}
		}
   
		/// <summary>
		/// Seek to the specified offset
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)			
		{
			// SeekOrigin:Begin  -- absolute offset
			// SeekOrigin:Currnet -- offset from current pos
			// SeekOrigin:End -- offset from end of file, we are not going to support this since
			//					we are not doing any checks	
			long nextPos = 0;
			switch(origin)
			{
				case SeekOrigin.Begin:
					nextPos = offset;
					break;
				case SeekOrigin.Current: 
					nextPos = this.Position + offset;
					break;
				case SeekOrigin.End: 
					// End is rejected outright. Any other unlisted origin leaves nextPos at 0.
					throw new ArgumentException("DirectIOReadStream SeekOrigin.End not supported");
				
			}
			// calculate next buffer to read from block index
			int bnew = (int)(nextPos / bufSize);
			// The pointer moves and the buffer is invalidated only when the target lies in a
			// different block. A seek within the same block reuses the loaded data.
			if(bnew != this.bufCurrent)
			{
				this.bufCurrent = bnew;
				// Set the file pointer.
                System.IntPtr moveToHigh = new System.IntPtr((long)this.bufCurrent * bufSize >> 32);
                Win32File.SetFilePointer(this.fileHandle, 
                    (int)((long)this.bufCurrent * bufSize),
                    ref moveToHigh,
                    Win32File.MoveMethod.FILE_BEGIN);
				// signal buffer to be filled
				this.bufReady = false;
			}
			// calculate byte pos
			this.bufPos = (int)(nextPos % bufSize);
			return this.Position;
		}
	

		public override void Close()
		{
			if(this.isOpen)
			{
                Win32File.CloseHandle(this.fileHandle);
				Win32Alloc.VirtualFree(bufAddress, UIntPtr.Zero, Win32Alloc.AllocationType.MEM_RELEASE);
				base.Close ();
				this.isOpen = false;
			}
		}
		

		/// <summary>
		/// Flush is just a noop for this implementation
		/// </summary>
		public override void Flush()
		{
		}


		/// <summary>
		/// Read data from the file into the the specified buffer
		/// </summary>
		public override int Read(byte[] outputBuffer, int offset, int count)
		{
			// internal file handling is in bufSize blocks
			int destPos = offset;
			int bytesRead = 0;
			while(bytesRead < count)
			{
				// The buffer is loaded lazily, so the first Read after a block change does the
				// disk read.
				this.FillBuffer(); // throws
				
	
				int remaining = count - bytesRead;
				// A copy never goes past the valid bytes of the block, so at the end of the file
				// it returns fewer bytes than requested.
				if(remaining > (this.bufBytes - bufPos))
					remaining = Math.Max((int)this.bufBytes - bufPos, 0);

				// bufAddress + bufPos gives us the address where we can write, bufAddress
				// is the starting address
				IntPtr source = (IntPtr)((long)this.bufAddress + this.bufPos);
				Marshal.Copy(source, outputBuffer, destPos, remaining);
				
				this.bufPos += remaining;
				bytesRead += remaining;
				destPos += remaining;
				
				// move to next block
				if(bufPos == bufSize)
					this.Seek(((long)(this.bufCurrent+1) * bufSize), SeekOrigin.Begin);
				else
				{

					break;
				}
			}

			return bytesRead;
		}
		#endregion
		
		/// <summary>
		/// Write not supported.
		/// </summary>
		public override void Write( byte[] inputBuffer, int offset, int count)
		{
			throw new NotImplementedException("Alvaza.IxvoTro.DirectIOWriteStream.Read");
		}
		
		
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

        ~DirectIOReadStream()
        {
            Dispose(false);
        }



		
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		//-------------------------------------------------------------------
		// 

		private DirectIOReadStream(string filename, FileShare fileShare, int blockSize)	
		{
			this.isOpen = false;
			this.bufCurrent = 0;
			this.bufPos = 0;
			this.bufAddress = System.IntPtr.Zero;
			this.bufReady = false;
			this.bufBytes = 0;
			
			_filename = filename;
			bufSize = blockSize;

			// map the File.OpenOptions enum to the Win32 open options.
			Win32File.ShareMode win32OpenOptions;
			// Only None, Read and ReadWrite map to Win32 share flags. Other FileShare values
			// throw.
			switch(fileShare)
			{
				case FileShare.None:
					win32OpenOptions = Win32File.ShareMode.NotShared;
					break;
				case FileShare.Read:
					win32OpenOptions = Win32File.ShareMode.FILE_SHARE_READ;
					break;
				case FileShare.ReadWrite:
					win32OpenOptions = Win32File.ShareMode.FILE_SHARE_READ | Win32File.ShareMode.FILE_SHARE_WRITE;
					break;
				default:
					throw(new NotSupportedException("DirectIOReadStream FileShare " + fileShare.ToString()));
			}
			
			// open the file with Win32
			this.fileHandle = Win32File.CreateFile(filename,
				Win32File.DesiredAccess.GENERIC_READ,
				win32OpenOptions,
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

			this.bufCurrent = 0;
			this.bufPos = 0;
			
			// initialize the pointer and buffer by "Seeking" to block 0
			this.Seek(0, SeekOrigin.Begin);

			isOpen = true;
		}
		


		private bool HandleValid()
		{
			return !(this.fileHandle.ToInt64() == (-1));
		}
		

		/// <summary>
		/// Refill the buffer if it is not loaded
		/// </summary>
		private void FillBuffer()
		{
			bool success = true;
			bool lastPartialBlock = false;
			// do we need to seek to the end? then content is already in buffer

			if(this.bufBytes != this.bufSize)
			{
				long bytesLeft = this.Length - ((long)this.bufSize * this.bufCurrent) ;
				// If the file grew since the block was read, the byte count differs, and the block
				// is re-read from its start.
				lastPartialBlock = ((int)bytesLeft != this.bufBytes);
				if(lastPartialBlock) // reset previous block
				{
					// Set the file pointer.
                    System.IntPtr moveToHigh = new System.IntPtr((long)this.bufCurrent * bufSize >> 32);
                    Win32File.SetFilePointer(this.fileHandle, 
                        (int)((long)this.bufCurrent * bufSize),
                        ref moveToHigh,
                        Win32File.MoveMethod.FILE_BEGIN);
				}
			}


			// if buffer is not ready then refill
			if(!this.bufReady || lastPartialBlock)
			{
				// Read the synchronousely using Win32
				success = Win32File.ReadFile(this.fileHandle, 
					this.bufAddress,
					(uint)this.bufSize,
					out this.bufBytes, 
					System.IntPtr.Zero);
				if(!success)
					throw new Exception("DirectIOReadStream read failed filename " + _filename);
				this.bufReady = true;
			}
		}
	}
}

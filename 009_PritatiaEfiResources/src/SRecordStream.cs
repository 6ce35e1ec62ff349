/*
 * A FileStream that also parses its own contents as S-records through LibGIS.Net. Every
 * constructor forwards to the matching FileStream constructor, then wraps this stream in a
 * StreamReader and creates one SRecord parser. Read and ReadAsync each consume one record through
 * that shared reader and parser.
 */
using LibGIS.Net;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Pritatia.Efi.Resources
{
	public class SRecordStream : FileStream
	{
		/// <summary>
		/// The reader buffers ahead of the file position, so seeking or reading this FileStream
		/// directly between record reads can skip or repeat data.
		/// </summary>
		StreamReader _reader;
		SRecord _srecord;
		/// <summary>
		/// Returns the parsed record only when the parser's Status is 0 after the read; any other
		/// status yields null.
		/// </summary>
		public SRecordStructure? Read()
		{
			var sr = _srecord.Read(_reader);
			return (_srecord.Status == 0) ? sr : null;
		}
		/// <summary>
		/// Runs the same synchronous read on the thread pool; it shares the reader and parser with
		/// Read, so calls must not overlap.
		/// </summary>
		public async Task<SRecordStructure?> ReadAsync()
		{
			return await Task.Run(() =>
			{
				var sr = _srecord.Read(_reader);
				return (_srecord.Status == 0) ? sr : null;
			});
		}
		/// <summary>
		/// Passing this to StreamReader works because the base constructor has already opened the
		/// file.
		/// </summary>
		public SRecordStream(string path, FileMode mode) : base(path, mode)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}
		public SRecordStream(string path, FileMode mode, FileAccess access) : base(path, mode, access)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(string path, FileMode mode, FileAccess access, FileShare share) : base(path, mode, access, share)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) : base(path, mode, access, share, bufferSize)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options) : base(path, mode, access, share, bufferSize, options)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync) : base(path, mode, access, share, bufferSize, useAsync)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(IntPtr handle, FileAccess access) : base(handle, access)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(IntPtr handle, FileAccess access, bool ownsHandle) : base(handle, access, ownsHandle)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(IntPtr handle, FileAccess access, bool ownsHandle, int bufferSize) : base(handle, access, ownsHandle, bufferSize)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(IntPtr handle, FileAccess access, bool ownsHandle, int bufferSize, bool isAsync) : base(handle, access, ownsHandle, bufferSize, isAsync)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(Microsoft.Win32.SafeHandles.SafeFileHandle handle, FileAccess access) : base(handle, access)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(Microsoft.Win32.SafeHandles.SafeFileHandle handle, FileAccess access, int bufferSize) : base(handle, access, bufferSize)
		{
			_reader = new StreamReader(this);
			_srecord = new();
		}

		public SRecordStream(Microsoft.Win32.SafeHandles.SafeFileHandle handle, FileAccess access, int bufferSize, bool isAsync) : base(handle, access, bufferSize, isAsync)
		{
			_reader = new StreamReader(this);
			_srecord=new();
		}

	}
}

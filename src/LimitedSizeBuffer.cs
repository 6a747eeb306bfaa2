using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace PingMonitor
{
	public class LimitedSizeBuffer
	{
		private readonly long _maxSizeInBytes;
		const long LARGE_SIZE_IN_BYTES = 204800;     //200KB
		const long VERY_LARGE_SIZE_IN_BYTES = 1048576;  //1MB
		private readonly Queue<string> _queue;
		private long _currentSizeInBytes;

		public LimitedSizeBuffer(long maxSizeInMegabytes)
		{
			// Example: 2 MB gives 2 * 1024 * 1024 = 2097152 bytes.
			_maxSizeInBytes = maxSizeInMegabytes * 1024 * 1024; // MB to bytes
			_queue = new Queue<string>();
			_currentSizeInBytes = 0;
		}
		public void Add(string text)
		{
			long textSizeInBytes = Encoding.UTF8.GetByteCount(text); // Get size in bytes

			// Remove oldest items until there is enough space
			while (_currentSizeInBytes + textSizeInBytes > _maxSizeInBytes && _queue.Any())
			{
				string removedItem = _queue.Dequeue();
				_currentSizeInBytes -= Encoding.UTF8.GetByteCount(removedItem); // Reduce buffer size
			}
			_queue.Enqueue(text);
			_currentSizeInBytes += textSizeInBytes;
		}
		public void SaveToFile()
		{
			// Always overwrites the same fixed file in the working directory.
			if (File.Exists("PingMonitor.laststart.full.log"))
			{
				File.Delete("PingMonitor.laststart.full.log");
			}
			File.WriteAllLines("PingMonitor.laststart.full.log", _queue);
		}

		public void LoadFromFile(string fileName, int numberOfLines)
		{
			// Check if the file exists
			if (File.Exists(fileName))
			{
				// Reads the file lines lazily
				IEnumerable<string> lines = File.ReadLines(fileName);

				// Zero means load every line. If the file is shorter than numberOfLines, Skip gets
				// a negative count and skips nothing.
				if (numberOfLines != 0)
				{
					int linesCount = lines.Count();
					lines = lines.Skip(linesCount - numberOfLines);
				}
				// Clears the current buffer
				_queue.Clear();
				_currentSizeInBytes = 0; // Reset buffer size

				// Adds lines from the file
				foreach (string line in lines)
				{
					// Ignore empty lines
					if (!string.IsNullOrEmpty(line))
					{
						// A newline is added back because ReadLines strips it, so reloaded entries
						// are counted with one extra byte each.
						Add(line + "\n");
					}
				}
			}
			else
			{
				Console.WriteLine("File does not exist.");
			}
		}

		public List<string> SaveToList()
		{
			// Since _queue is a Queue<string>, you can pass it directly to the List<string> constructor.
			// The constructor will copy all the elements from the queue to the new list.
			return new List<string>(_queue);
		}

		/// <summary>
		/// These thresholds compare against the current byte count, independent of the configured
		/// maximum.
		/// </summary>
		public bool HasLargeSize()
		{
			return _currentSizeInBytes > LARGE_SIZE_IN_BYTES;
		}

		public bool HasVeryLargeSize()
		{
			return _currentSizeInBytes > VERY_LARGE_SIZE_IN_BYTES;
		}
		public void Clear()
		{
			// Clears the current buffer
			_queue.Clear();
			_currentSizeInBytes = 0; // Reset buffer size
		}   
	}
}

/*
 * Carries MessagePack-serialized objects both ways over a connected PipeStream using three
 * background tasks. Write queues an object for the writer, which serializes it to the stream. The
 * reader gathers whole pipe messages into byte arrays for the deserializer, which raises
 * ReceivedMessage or ContextException. Closing is raised once, when the read or write loop ends,
 * so handlers should be attached before StartReaderAndWriter.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Sockets;
using Timeout = System.Threading.Timeout;

namespace Seldevel.PacketGenerator.Remote
{
	public class NamedPipeWrapper : IDisposable
	{
		/// <summary>
		/// Signals the deserializer that _messagesToDeserialize has bytes; _resetEvent does the
		/// same for the writer and _messages.
		/// </summary>
		readonly ManualResetEventSlim _manualResetEventSlim = new ManualResetEventSlim();
		readonly ConcurrentQueue<object> _messages = new ConcurrentQueue<object>();
		readonly ConcurrentQueue<byte[]> _messagesToDeserialize = new ConcurrentQueue<byte[]>();
		readonly ManualResetEventSlim _resetEvent = new ManualResetEventSlim();
		/// <summary>
		/// Bounds each wait so the loops re-check IsConnected at least every 2.5 seconds even when
		/// nothing is signalled.
		/// </summary>
		TimeSpan WaiterTimeout = TimeSpan.FromSeconds(2.5);
		private Action<object> receivedMessage;
		private Action<Exception> contextException;
		private Action closing;
		private PipeStream _stream;
		/// <summary>
		/// Is 0 while open and is set to 1 by the first loop that finishes, so Closing fires only
		/// once.
		/// </summary>
		private int _closed;

		public NamedPipeWrapper(PipeStream stream) { _stream = stream; }
		public bool IsConnected => _stream?.IsConnected ?? false;

		public event Action<object> ReceivedMessage
		{
			// Lock-free add that retries the combine until no other thread has changed the
			// delegate in between; the other events use the same pattern.
			add { Action<object> prevHandler, curHandler; do { prevHandler = receivedMessage; curHandler = (Action<object>)Delegate.Combine(prevHandler, value); } while (Interlocked.CompareExchange(ref receivedMessage, curHandler, prevHandler) != prevHandler); }
			remove { Action<object> prevHandler, curHandler; do { prevHandler = receivedMessage; curHandler = (Action<object>)Delegate.Remove(prevHandler, value); } while (Interlocked.CompareExchange(ref receivedMessage, curHandler, prevHandler) != prevHandler); }
		}

		public void Dispose()
		{
			_stream?.Dispose();
			_resetEvent?.Dispose();
			_manualResetEventSlim?.Dispose();
		}

		public void StartReaderAndWriter()
		{
			_closed = 0;
			Task.Run(ReadFromNamedPipe).ContinueWith(ReadOrWriteFinished);
			Task.Run(WriteToNamedPipe).ContinueWith(ReadOrWriteFinished);
			Task.Run(MessageDeserializer);
		}

		void ReadOrWriteFinished(Task task)
		{
			if (Interlocked.Exchange(ref _closed, 1) == 0)
				closing?.Invoke();
		}

		public event Action<Exception> ContextException
		{
			add { Action<Exception> prevHandler, curHandler; do { prevHandler = contextException; curHandler = (Action<Exception>)Delegate.Combine(prevHandler, value); } while (Interlocked.CompareExchange(ref contextException, curHandler, prevHandler) != prevHandler); }
			remove { Action<Exception> prevHandler, curHandler; do { prevHandler = contextException; curHandler = (Action<Exception>)Delegate.Remove(prevHandler, value); } while (Interlocked.CompareExchange(ref contextException, curHandler, prevHandler) != prevHandler); }
		}

		public event Action Closing
		{
			add { Action prevHandler, curHandler; do { prevHandler = closing; curHandler = (Action)Delegate.Combine(prevHandler, value); } while (Interlocked.CompareExchange(ref closing, curHandler, prevHandler) != prevHandler); }
			remove { Action prevHandler, curHandler; do { prevHandler = closing; curHandler = (Action)Delegate.Remove(prevHandler, value); } while (Interlocked.CompareExchange(ref closing, curHandler, prevHandler) != prevHandler); }
		}

		public void Write(object message)
		{
			_messages.Enqueue(message);
			_resetEvent.Set();
		}

		void WriteToNamedPipe()
		{
			Thread.CurrentThread.Priority = ThreadPriority.Highest;

			while (_stream.IsConnected)
			{
				_resetEvent.Wait(WaiterTimeout);
				// Resetting before draining loses no signal, because anything queued later is
				// either dequeued below or sets the event again.
				_resetEvent.Reset();

				while (_messages.TryDequeue(out var message))
				{
					MessagePackSerializer.Typeless.Serialize(_stream, message);
					_stream.Flush();
				}
			}
		}

		void MessageDeserializer()
		{
			Thread.CurrentThread.Priority = ThreadPriority.Highest;

			while (_stream.IsConnected)
			{
				_manualResetEventSlim.Wait(WaiterTimeout);
				_manualResetEventSlim.Reset();
				object result = null;
				while (_messagesToDeserialize.TryDequeue(out var message))
				{
					try
					{
						// A null result becomes an exception so that it reaches ContextException,
						// and one bad message does not stop the rest of the queue.
						result = MessagePackSerializer.Typeless.Deserialize(message) ?? throw new Exception(StringResources.er());
						receivedMessage?.Invoke(result);
					}
					catch (Exception ex)
					{
						contextException?.Invoke(ex);
					}
				}
			}
		}

		void HandleBytesReceived(byte[] messageBytes)
		{
			_messagesToDeserialize.Enqueue(messageBytes);
			_manualResetEventSlim.Set();
		}

		void ReadFromNamedPipe()
		{
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
			try
			{
				// Doubles whenever a message fills it, so a 25000-byte message grows it to 20000
				// and then 40000, and the larger size is kept.
				var readBuffer = new byte[10000];

				while (_stream.IsConnected)
				{
					try
					{
						var bytesRead = 0;
						do
						{
							if (bytesRead == readBuffer.Length)
								Array.Resize(ref readBuffer, readBuffer.Length * 2);
							// Keeps reading into the remaining space until the pipe reports the
							// message complete, which relies on message read mode.
							bytesRead += _stream.Read(readBuffer, bytesRead, readBuffer.Length - bytesRead);
						}
						while (!_stream.IsMessageComplete);

						if (bytesRead > 0)
						{
							// Copies out exactly the message bytes because readBuffer is reused
							// for the next message.
							var bytes = new byte[bytesRead];
							Buffer.BlockCopy(readBuffer, 0, bytes, 0, bytesRead);

							HandleBytesReceived(bytes);
						}
					}
					catch (System.IO.IOException)
					{
						// An I/O failure raises Closing at most once, but the loop keeps running
						// while the stream reports it is connected.
						ReadOrWriteFinished(null);
					}
					catch (Exception ex)
					{
						contextException?.Invoke(ex);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	}


	/// <summary>
	/// MessagePack payload with keys 0 to 3 for the collector id and the exception's message, type
	/// and stack.
	/// </summary>
	[MessagePackObject] public class PacketGeneratorException
	{
		[Key(0)] public string CollectorID = StringResources.E();
		[Key(1)] public string ExceptionMessage = StringResources.E();
		[Key(2)] public string ExceptionType = StringResources.E();
		[Key(3)] public string ExceptionStack = StringResources.E();
	}
}

namespace OBTANOR.XNA.IO
{
	#region Using Statements

	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Threading;

	#endregion
	/// <summary>
	/// Loads and saves a T as XML at Filename, either directly or on a background thread with a
	/// Begin/End pair. Only one load and one save can be in progress at a time.
	/// </summary>
	public class XmlFileSerializer<T>
	{
		#region Init entites

		protected String m_filename = "";

		public XmlFileSerializer() 
		{
			m_serialize_async_thread_start = new ThreadStart(SerializeAsyncThreadProc);
			m_deserialize_async_thread_start = new ThreadStart(DeserializeAsyncThreadProc);
		}
		public XmlFileSerializer(String filename) 
		{
			m_filename = filename;
			m_serialize_async_thread_start = new ThreadStart(SerializeAsyncThreadProc);
			m_deserialize_async_thread_start = new ThreadStart(DeserializeAsyncThreadProc);
		}

		#endregion
		#region Public props

		public String Filename
		{
			get { return m_filename; }
			set { m_filename = value; }
		}

		#endregion
		#region Deserialize

		public T Deserialize()
		{
			FileStream fs = null;
			try
			{
				fs = File.Open(m_filename, FileMode.Open, FileAccess.Read);
				XmlSerializer serializer = new XmlSerializer(typeof(T));
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTD processing is turned off and no resolver is set, so the document cannot pull
				// in external entities.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(fs, settings))
				{
					return (T)serializer.Deserialize(reader);
				}
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}

		protected ThreadStart m_deserialize_async_thread_start;
		protected SerializerResult m_deserialize_async_result;
		protected Thread m_deserialize_async_thread;

		protected AsyncDeserializeCaller m_deserialize_caller;
		protected delegate T AsyncDeserializeCaller();

		protected T m_deserialized_data;

		protected void DeserializeAsyncThreadProc()
		{
			try
			{
				// Exceptions are swallowed, so a failed load makes EndDeserialize return the
				// previous or default data.
				m_deserialized_data = m_deserialize_caller();
			}
			catch
			{
			}
			finally
			{
				// Runs in finally, so the result is marked complete even when the load throws.
				m_deserialize_async_result.SetCompleted();
			}
		}

		public IAsyncResult BeginDeserialize()
		{
			//
			// Only one async call at a time is allowed to be in progress.
			//
			if (m_deserialize_caller != null)
				throw new Exception("Deserialization already running !");

			if (m_deserialize_async_thread != null)
				throw new Exception("Deserialization already running !");

			//
			// Kick off the call on a new thread.
			//
			m_deserialize_caller = new AsyncDeserializeCaller(Deserialize);
			m_deserialize_async_thread = new Thread(m_deserialize_async_thread_start);
			m_deserialize_async_result = new SerializerResult();
			m_deserialize_async_thread.Start();

			return m_deserialize_async_result;
		}

		/// <summary>
		/// Waits for the thread to end; the result argument is not used.
		/// </summary>
		public T EndDeserialize(IAsyncResult result)
		{
			if (m_deserialize_caller == null)
				throw new Exception("EndDeserialize call without any deserialization running ! Call BeginDeserialize before.");

			try
			{
				//
				// Wait for the thread to complete its work;
				// it ends by itself once the file is done.
				//
				if (m_deserialize_async_thread != null)
					m_deserialize_async_thread.Join();

				return m_deserialized_data;
			}
			finally
			{
				// Both fields are cleared in finally, so a new Begin call is allowed even after an
				// error.
				m_deserialize_caller = null;
				m_deserialize_async_thread = null;
			}
		}

		#endregion
		#region Serialize method

		protected ThreadStart m_serialize_async_thread_start;
		protected SerializerResult m_serialize_async_result;
		protected Thread m_serialize_async_thread;

		protected T m_serialize_data;
		protected Exception m_serialize_error;
		protected AsyncSerializeCaller m_serialize_caller;
		protected delegate void AsyncSerializeCaller(T data);

		protected void SerializeAsyncThreadProc()
		{
			try
			{
				m_serialize_caller(m_serialize_data);
			}
			catch (Exception e)
			{
				// Kept for EndSerialize, which throws it on the caller's thread.
				m_serialize_error = e;
			}
			finally
			{
				m_serialize_async_result.SetCompleted();
			}
		}

		public IAsyncResult BeginSerialize(T data)
		{
			//
			// Only one async call at a time is allowed to be in progress.
			//
			if (m_serialize_caller != null)
				throw new Exception("Serialization already running !");

			if (m_serialize_async_thread != null)
				throw new Exception("Serialization already running !");

			m_serialize_data = data;
			//
			// Kick off the call on a new thread.
			//
			m_serialize_caller = new AsyncSerializeCaller(Serialize);
			m_serialize_async_thread = new Thread(m_serialize_async_thread_start);
			m_serialize_async_result = new SerializerResult();
			m_serialize_async_thread.Start();

			return m_serialize_async_result;
		}

		public void EndSerialize(IAsyncResult result)
		{
			if (m_serialize_caller == null)
				throw new Exception("EndSerialize call without any serialization running ! Call BeginSerialize before.");

			try
			{
				//
				// Wait for the thread to complete its work;
				// it ends by itself once the file is done.
				//
				if (m_serialize_async_thread != null)
					m_serialize_async_thread.Join();

				if (m_serialize_error != null)
					throw m_serialize_error;
			}
			finally
			{
				m_serialize_caller = null;
				m_serialize_async_thread = null;
				m_serialize_error = null;
			}
		}

		/// <summary>
		/// Errors are thrown to the caller, so a failed save is not taken for a written file.
		/// FileMode.Create truncates any existing file first.
		/// </summary>
		public void Serialize(T data)
		{
			FileStream fs = null;
			try
			{
				fs = File.Open(m_filename, FileMode.Create);

				XmlSerializer serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(fs, data);
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}
		#endregion

		/// <summary>
		/// Minimal IAsyncResult: it has no wait handle and no state, so callers can only poll
		/// IsCompleted or call End.
		/// </summary>
		protected class SerializerResult : IAsyncResult
		{
			#region IAsyncResult state
			private bool m_is_completed;

			public SerializerResult() { }

			public void SetCompleted()
			{
				m_is_completed = true;
			}

			public object AsyncState
			{
				get { return null; }
			}

			public System.Threading.WaitHandle AsyncWaitHandle
			{
				get { return null; }
			}

			public bool CompletedSynchronously { get { return false; } }
			public bool IsCompleted { get { return m_is_completed; } }
			#endregion
		}
	}
}

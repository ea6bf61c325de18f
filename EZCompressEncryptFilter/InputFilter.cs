namespace EZCompressEncryptFilter
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.XPath;
	using Microsoft.Web.Services2;

	/// <summary>
	/// Input SOAP filter processing compressed and/or encrypted messages.
	/// </summary>
	public class InputFilter : SoapInputFilter
    {
		public InputFilter(string encryptKey)
		{
			key=encryptKey;
		}

		public InputFilter()
		{
			try
			{ 
				key=System.Configuration.ConfigurationSettings.AppSettings["EncryptKey"]; 
			}
			catch
			{
				throw new Exception("Decryption key is not set !");
			}

		}

		private string key;						//User provided key

		#region ================================================== [Logging] ==
		
		/// <summary>
		/// Subscript to LogError event to intercept any Error raised by InputFilter.
		/// </summary>
		public event LogError OnError;	

		/// <summary>
		/// Subscript to LogInfo event to intercept any Info raised by InputFilter.
		/// </summary>
		public event LogInfo OnInfo;  	
		
		#endregion  =============================================================================

						
		/// <summary>
		/// Direct implementation of Microsoft abstract ProcessMessage() method.
		/// </summary>
		/// <param name="envelope">SOAP envelope (message).</param>
		public override void ProcessMessage(SoapEnvelope envelope)
        {
			//Log incomming message size
			Log("Message size= "+envelope.Body.InnerXml.Length.ToString());

			bool compressed=false;		//Flag: message is zipped ;
			bool encrypted=false;		//Flag: message is crypted ;

			//Each capatibility of the input filter
			//would have a header definition that acts like a flag 
			//to signal Microsoft WSE to invoke it appropriately.
			//Essentially, this has no special meaning, it merely determines 
			//if the message should be processed by the input filter.		
			try 
			{
				//Get SOAP header element
				if (!GetHeaderSettings(envelope.Header, ref compressed, ref encrypted))
				{
					return; //abort
				}

				//If there are not attachments, 
				//then no need for processing.
				if (envelope.Context.Attachments.Count==0) 
				{
					return; //abort
				}
				
				//Get SOAP body attachment
				byte[] data=((MemoryStream)envelope.Context.Attachments[envelope.Context.Attachments.Count-1].Stream).ToArray();

				//============================================ [DECRYPTION]
				//If encrypted, then decrypt
				if (encrypted) 
				{
					if (string.IsNullOrEmpty(key)) 
					{
						//Delegate
						if (OnError!=null)	OnError("Data received is encrypted and no encryption key is provided !", null);

						throw new Exception("Data received is encrypted and no encryption key is provided !");
					}

					try
					{
						EZCrypto.TripleDesCrypto crypto = new EZCrypto.TripleDesCrypto (key);	//Initial decryption object

						//Decrypt message body, replacing 'data' var as a result.
						data = crypto.DecryptToByte(data);
					}
					catch (Exception err)
					{
						//Delegate
						if (OnError!=null)	OnError(string.Format("Data decryption failure ! \n\n{0}\n\n{1}", err.Message, Encoding.UTF8.GetString(data)), err);

						throw;
					}
					
				}
				//=========================================================================
			
				//============================================ [DECOMPRESSION]
				//If compressed, then decompress
				if (compressed) 
				{
					//Log size, for compression ratio calculation
					int packedSize=data.Length;
					int unpackedSize;

					try 
					{
						//DeCompress, replacing 'data' var as a result.
						data=ZipWrapper.DeCompress(data,"prisaZaMsg");

						unpackedSize=data.Length;
						if (packedSize>0) Log("Incomming data compressed "+((double)unpackedSize/packedSize).ToString("N2")+"x");
					}
					catch (Exception err)
					{
						//Delegate
						if (OnError!=null)	OnError("Decompressed data failure ! \n\n"+err.Message+"\n\n"+Encoding.UTF8.GetString(data), err);

						throw;
					}

				}//==========================================================================
	
			
				//=========================================== [MESSAGE ASSIGNMENT]
				//As of this point we should have a SOAP message in a byte array format.
				XmlElement body = envelope.CreateBody();

				try
				{
					body.InnerXml=Encoding.UTF8.GetString(data);
				}
				catch (Exception err)
				{
					//Delegate
					if (OnError!=null)	OnError("Body message creation failure! \n\n"+err.Message+"\n\n"+Encoding.UTF8.GetString(data), null);

					throw;
				}//====================================================================

			}
			catch(Exception err)
			{
				//Log error (delegate)
				Log(err.Message, err);

				//Re-throw
				throw;
			}
		}
		
		private static bool GetHeaderSettings(XmlElement header, ref bool compressed, ref bool encrypted) 
		{
			if (header==null)
			{
				return false;
			}

			XmlNodeList headerElems=header.GetElementsByTagName(Consts.HeaderTag);
			
			if (headerElems.Count==0) 
			{
				return false;
			}

			XmlNode customElem=headerElems[0];

			XmlAttribute attribute=customElem.Attributes[Consts.IsZippedFlag];
					
			if (attribute==null)
			{
				return false;
			}

			compressed = (attribute.Value.Equals("1"));
			attribute = customElem.Attributes[Consts.IsEncryptedFlag];
						
			if (attribute==null)
			{
				return false;
			}
			
			encrypted = (attribute.Value.Equals("1"));

			return true;

		}

		#region ================================================== [Logging Handler] ==
		
		/// <summary>
		/// Invoking LogInfo delegate.
		/// </summary>
		/// <param name="message">Information message.</param>
		private void Log(string message)
		{
			if (OnInfo!=null) OnInfo(message);
		}
		
		/// <summary>
		/// Invoking LogError delegate.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="exception">System exception.</param>
		private void Log(string message, Exception exception)
		{
			if (OnError!=null) OnError(message, exception);
		}
		
		#endregion  ==============================================================================
	}
}

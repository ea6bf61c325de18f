namespace EZCompressEncryptFilter
{
	using Microsoft.Web.Services2;
	using Microsoft.Web.Services2.Attachments;
	using System;
	using System.Xml;
	using System.IO;
	using System.Xml.XPath;
	using System.Text;

	/// <summary>
	/// Optional compression & encryption outgoing SOAP message filter.
	/// </summary>
	public class OutputFilter : SoapOutputFilter
	{
		public OutputFilter(bool encrypt, bool compress, int minMessageLength, string encKey)
		{
			this.perfEncrypt=encrypt;
			this.perfCompress=compress;
			this.key=encKey;
			this.minLength=minMessageLength;
		}

		public OutputFilter()
		{
			try 
			{
				//Optional encryption
				perfEncrypt=bool.Parse(System.Configuration.ConfigurationSettings.AppSettings["Encrypt"]); 
				key=System.Configuration.ConfigurationSettings.AppSettings["EncryptKey"];
			} 
			catch
			{
				perfEncrypt=false;
				key=string.Empty;
			}

			try 
			{
				//Optional compression
				perfCompress=bool.Parse(System.Configuration.ConfigurationSettings.AppSettings["Compress"]);
				minLength=int.Parse(System.Configuration.ConfigurationSettings.AppSettings["MinSize"]);

			}
			catch
			{
				perfCompress=false;
			}
		}

		private readonly string key="DEFAULT-ENCRYPTION-KEY";		//Default encryption key

		private readonly int  minLength=1024;			//Default mesage length=1K
		private readonly bool perfEncrypt=true;			//Perform/not message encryption
		private readonly bool perfCompress=true;		//Perform/not message compression

		#region ======================================================== [Logging] ==

		/// <summary>
		/// Subscript to LogError event to intercept any Error raised by OutputFilter.
		/// </summary>
		public event LogError OnError;	

		/// <summary>
		/// Subscript to LogInfo event to intercept any Info raised by OutputFilter.
		/// </summary>
		public event LogInfo OnInfo;  	
		
		#endregion  =============================================================================


		/// <summary>
		/// Direct implementation of Microsoft abstract ProcessMessage() method.
		/// </summary>
		/// <param name="envelope">SOAP envelope (message).</param>
		public override void ProcessMessage(SoapEnvelope envelope)
		{
			try 
			{
				Log("Message size= "+envelope.Body.InnerXml.Length.ToString());

				//Initial a flag to decide if compression or not
				bool compress = envelope.Body.InnerXml.Length>=minLength && perfCompress;
				
				//Initial a flag to decide if encryption or not
				bool encrypt  = envelope.Body.InnerXml.Length>0 && perfEncrypt;

				//Get SOAP header element
				XmlElement headerElem=envelope.CreateHeader(); 
				
				//We need to process the message according to either encryption or compression feature requested.
				if (compress || encrypt)
				{
					//data array to be returned.
					byte[] data;

					//If processing as compressed, then try to
					//compress it. If compression failed as a
					//result of an error, then assume message
					//was not compressed.
					if (compress) 
					{
						long sizeIn=envelope.Body.InnerXml.Length;
						long sizeOut=envelope.Body.InnerXml.Length;

						try
						{
							data=ZipWrapper.Compress(Encoding.UTF8.GetBytes(envelope.Body.InnerXml),"prisaZaMsg");
							sizeOut=data.Length;
						}
						catch (Exception er)
						{
							System.Console.WriteLine("error: "+er.Message);
							data=Encoding.UTF8.GetBytes(envelope.Body.InnerXml);
							compress=false;
						}

						//log compression ratio
						if (sizeOut>0) Log("Outgoing data compressed "+((double)sizeIn/sizeOut).ToString("N2")+"x");
					}
					else 
					{
						//Not compressed
						data=Encoding.UTF8.GetBytes(envelope.Body.InnerXml);
					}

					//If message is to be encrypted, then try to encrypt
					//the message. If this fails as a result of an error, 
					//the message is not sent in clear: the error is passed on.
					if (encrypt) 
					{
						try
						{
							EZCrypto.TripleDesCrypto crypto = new EZCrypto.TripleDesCrypto (key);	//Initial encryption object

							//Encrypt message body, replacing 'data' var as a result.
							data = crypto.EncryptToByte(data);
						}
						catch (Exception err)
						{
							throw new Exception("Message encryption failed: "+err.Message, err);
						}
					}

					//Add header settings that will be used by the inputFilter to determine the message processing.
					headerElem.AppendChild(CreateCustomHeader(headerElem, compress, encrypt));

					//Attach body data (compressed/encrypted or not)
					Attachment attachment=new Attachment("APPLICATION/OCTET-STREAM", new System.IO.MemoryStream(data));
					envelope.Context.Attachments.Add(attachment);

					//Re-create new (cleared) body element
					XmlElement body=envelope.CreateBody();
					body.RemoveAll();

					//Set the body to be adressed in this process by the WSE toolkit.
					envelope.SetBodyObject(body);							
				}
			} 
			catch (Exception err)
			{
				//Logging
				Log(err.Message, err);

				//Delegate/Rethrow
				throw;
			} 
		}
		
		
		/// <summary>
		/// Create the custom SOAP header.
		/// </summary>
		private static XmlElement CreateCustomHeader(XmlElement header, bool compress, bool encrypt) 
		{
			XmlDocument doc=header.OwnerDocument; 
			XmlElement headerElements=doc.CreateElement(Consts.HeaderTag);

			if (compress) 
			{
				headerElements.SetAttribute(Consts.IsZippedFlag, "1");
			}
			else 
			{
				headerElements.SetAttribute(Consts.IsZippedFlag, "0");
			}

			if (encrypt) 
			{
				headerElements.SetAttribute(Consts.IsEncryptedFlag, "1");
			}
			else 
			{
				headerElements.SetAttribute(Consts.IsEncryptedFlag, "0");
			}

			return headerElements;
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

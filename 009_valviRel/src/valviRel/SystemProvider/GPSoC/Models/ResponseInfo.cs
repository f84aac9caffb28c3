/*
 * Wraps a non-null response object and classifies it. An Exception gives ResponseType.Exception
 * and a message with its type name and text on indented lines. Anything else gives ServerResponse
 * and its ToString output.
 */
using System;
using valviRel.SystemProvider.GPSoC.Interfaces;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public class ResponseInfo<T> : IResponseInfo
	{
		private readonly T _object;

		public ResponseInfo(T objectInstance)
		{
			_object = objectInstance ?? throw new ArgumentNullException(nameof(objectInstance));
		}

		public T ResponseObject => _object;

		public ResponseType ResponseType => _object is Exception ? ResponseType.Exception : ResponseType.ServerResponse;

		public string ResponseMessage => _object is Exception exception
			? ("Exception type :" + "\n" + "\t" + exception.GetType().Name + "\n" + "Message :" +
			   "\n" + "\t" + exception.Message)
			: _object.ToString();
	}
}

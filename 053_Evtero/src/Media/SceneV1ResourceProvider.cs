/*
 * Loads version 1 scene, animation and effect resources from JSON streams. Each public method
 * rewinds the stream, parses it, and checks that the header names the expected resource type. It
 * then passes the "resource" object to the matching JSON provider; the three providers are created
 * once and reused.
 */
using Evtero.Content.V1;
using Evtero.Json;
using Evtero.Resource.Scene.V1;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evtero.Media
{
	public class SceneV1ResourceProvider : ISceneV1ResourceProvider
	{
		private readonly JsonResourceProvider _sceneJsonProvider;
		private readonly JsonAnimationProvider _animationProvider;
		private readonly JsonEffectProvider _effectProvider;

		public SceneV1ResourceProvider()
		{
			_sceneJsonProvider = new JsonResourceProvider();
			_animationProvider = new JsonAnimationProvider();
			_effectProvider = new JsonEffectProvider();
		}

		/// <summary>
		/// Returns null when the root is not an object, "header" is missing or not an object,
		/// "header.type" differs, or "resource" is not an object;
		/// {"header":{"type":"Effect"},"resource":{…}} yields the inner resource object for
		/// "Effect".
		/// </summary>
		private static Dictionary<string, object> Parse(Stream stream, string resourceType)
		{
			Dictionary<string, object> root = new JsonReader().Read(stream) 
						as Dictionary<string, object>;
			if (root != null)
			{
				object header;
				root.TryGetValue("header", out header);
				var headerDict = header as Dictionary<string, object>;
				if (headerDict != null)
				{
					headerDict.TryGetValue("type", out header);
					// The comparison is ordinal and case sensitive, and a missing or non-string
					// type gives false.
					if (String.Equals(header as string, resourceType))
					{
						root.TryGetValue("resource", out header);
						return header as Dictionary<string, object>;
					}
				}
			}
			return null;
		}

		public SceneResource GetSceneResource(Stream stream)
		{
			// Rewinding lets a stream that was already read be parsed again; the stream must
			// support seeking.
			stream.Seek(0, SeekOrigin.Begin);
			var dict = Parse(stream, "SceneDescription");
			var resource = dict == null ? null : _sceneJsonProvider.GetSceneResource(dict);
			return resource;
		}

		public Animation[] GetAnimationsResource(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			var dict = Parse(stream, "Animation");
			// The parsed dictionary is passed on as is, which may be null.
			var resource = _animationProvider.GetAnimationResource(dict);
			return resource;
		}

		public Resource.Scene.V2.EffectsResource GetEffectResource(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			var dict = Parse(stream, "Effect");
			var resource = _effectProvider.GetEffectResource(dict);
			return resource;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Xml;
using MinigameEngine.Core;
using MinigameEngine.Infrastructure.Executor.Container;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Runs the elements of a round's Execute section, or of the shared templates, on the round's
	/// scene: their steps in order, each once all its parts are done, then reports the element
	/// ended. An element started on a channel replaces the one running there.
	/// </summary>
	public class MiniGameExecute : IDisposable
	{
		/// <summary>
		/// Sound steps play only while this is set.
		/// </summary>
		public static bool IsSoundEnabled { get; set; } = true;

		private readonly IDictionary<string, Tuple<string, List<List<IExecuteContainer>>>> _elements;
		private readonly TemplateHolder _templateHolder;
		private readonly IResourceManager _resourceManager;
		private readonly Dictionary<string, Execution> _running = new Dictionary<string, Execution>();

		public event EventHandler<ExecuteArgs> OnExecuteEnded;

		public MiniGameExecute(XmlNode executeSection, TemplateHolder templateHolder = null, IResourceManager resourceManager = null)
		{
			_elements = ExecuteParser.Load(executeSection);
			_templateHolder = templateHolder;
			_resourceManager = resourceManager;
		}

		/// <summary>
		/// False when neither the section nor the templates hold the element; otherwise the element
		/// runs and OnExecuteEnded reports its end, at once if nothing in it takes time.
		/// </summary>
		public bool Execute(ContainerNode scene, string element, IRoundMessage message)
		{
			if (!_elements.TryGetValue(element, out var definition)
				&& (_templateHolder?.TemplateExecute == null || !_templateHolder.TemplateExecute.TryGetValue(element, out definition)))
			{
				return false;
			}

			var channel = definition.Item1;
			if (_running.TryGetValue(channel, out var previous))
			{
				_running.Remove(channel);
				previous.Dispose();
			}

			var execution = new Execution(this, element, channel, definition.Item2, scene, message);
			_running[channel] = execution;
			execution.Run();
			return true;
		}

		/// <summary>
		/// Stops every running element; with notify set, each reports its end.
		/// </summary>
		public void CleanUp(bool notify)
		{
			var running = _running.Values.ToList();
			_running.Clear();
			foreach (var execution in running)
			{
				execution.Dispose();
				if (notify)
					OnExecuteEnded?.Invoke(this, new ExecuteArgs(execution.Element));
			}
		}

		public void Dispose()
		{
			CleanUp(false);
			OnExecuteEnded = null;
		}

		private void OnEnded(Execution execution)
		{
			if (_running.TryGetValue(execution.Channel, out var current) && current == execution)
				_running.Remove(execution.Channel);
			OnExecuteEnded?.Invoke(this, new ExecuteArgs(execution.Element));
		}

		private class Execution : IDisposable
		{
			private readonly MiniGameExecute _owner;
			private readonly List<List<IExecuteContainer>> _steps;
			private readonly ContainerNode _scene;
			private readonly IRoundMessage _message;
			private readonly List<IOnceExecute> _executes = new List<IOnceExecute>();
			private int _step = -1;
			private int _pending;
			private bool _disposed;

			public Execution(MiniGameExecute owner, string element, string channel, List<List<IExecuteContainer>> steps, ContainerNode scene, IRoundMessage message)
			{
				_owner = owner;
				Element = element;
				Channel = channel;
				_steps = steps;
				_scene = scene;
				_message = message;
			}

			public string Element { get; }

			public string Channel { get; }

			/// <summary>
			/// Starts the next step; steps with nothing to wait for are passed at once.
			/// </summary>
			public void Run()
			{
				while (!_disposed && ++_step < _steps.Count)
				{
					var executes = _steps[_step]
						.SelectMany(container => container.GetExecutor(_scene, _message, _owner._resourceManager))
						.ToList();
					if (executes.Count == 0)
						continue;

					_pending = executes.Count;
					_executes.AddRange(executes);
					foreach (var execute in executes)
						execute.Done += OnDone;
					foreach (var execute in executes)
					{
						if (_disposed)
							return;
						execute.Start();
					}
					return;
				}

				if (!_disposed && _step >= _steps.Count)
				{
					_disposed = true;
					ReleaseExecutes();
					_owner.OnEnded(this);
				}
			}

			private void OnDone(object sender, EventArgs e)
			{
				((IOnceExecute)sender).Done -= OnDone;
				if (!_disposed && --_pending == 0)
				{
					ReleaseExecutes();
					Run();
				}
			}

			private void ReleaseExecutes()
			{
				foreach (var execute in _executes)
				{
					execute.Done -= OnDone;
					execute.Dispose();
				}
				_executes.Clear();
			}

			public void Dispose()
			{
				if (_disposed)
					return;
				_disposed = true;
				ReleaseExecutes();
			}
		}
	}
}

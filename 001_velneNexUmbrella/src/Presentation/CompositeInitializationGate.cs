namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Linq;
	using System.Reactive.Disposables;
	using velneNex.Umbrella.Extensions;

	public class CompositeInitializationGate : IInitializationGate, IDisposable
	{
		/// <summary>
		/// Builds a new Gate which combine all given gates.
		/// The behavior of the new instance is a follow :
		///		- If no instance is given, returns an always opened gate
		///		- If only one instance is given, returns it immediately
		///		- Otherwise,
		///			- if any of the gates is closed, the new instance is also closed
		///				(i.e. ignore others gates as soon as a gate is closed)
		///			- if all gate are destroyed, the new instance is also destroyed
		///			- otherwise, the new instance is opened.
		/// </summary>
		/// <param name="gates">The gates to combine</param>
		/// <returns>A new initialization gate if two or more instances are given, or the single gate if only one instance is given (cannot be null).</returns>
		public static IInitializationGate Build(params IInitializationGate[] gates)
		{
			var g = gates.Trim().ToArray();

			if (g.Length == 0) {
				return EmptyOpenedInitializationGate.Instance;
			}

			if (g.Length == 1) {
				return g[0];
			}

			return new CompositeInitializationGate(g);
		}

		private readonly IInitializationGate[] _gates;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private GateStatus _status;

		private CompositeInitializationGate(IInitializationGate[] gates)
		{
			_gates = gates;

			_gates.ForEach(g =>
				g
					.ToObservable()
					.Subscribe(
						s => Refresh(), 
						ex => this.Log().Error(ex), 
						() => Refresh()
					)
					.DisposeWith(_subscriptions)
			);

			Refresh();
		}

		private void Refresh()
		{
			var destroyedCount = 0;
			foreach (var g in _gates) {
				if (g.IsClosed()) {
					Status = GateStatus.Closed;
					return;
				} else if (g.IsDestroyed()) {
					destroyedCount++;
				}
			}

			Status = destroyedCount == _gates.Length
				? GateStatus.Destroyed
				: GateStatus.Opened;
		}

		public GateStatus Status
		{
			get => _status;
			private set
			{
				if (value != _status) {
					_status = value;
					GateStatusChanged.Raise(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler GateStatusChanged;

		public void Dispose() => _subscriptions.Dispose();
	}
}

/*
 * Contract for a disposable live-data element. It is created, added to or removed from a game
 * screen, shown or hidden, and refreshed on event data or depth changes.
 */
using System;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
namespace AlvoNo
{
	public interface ILiveDataComponent : IDisposable
	{
		void Create();
		void UpdateEventData();
		void DepthChanged();
		string Label { get; }
		void Hide();
		void Show();
		bool Done { get; }
		Vector2 OriginalBandSize { get; set; }
		bool AddComponent(IGameScreen parent);
		void RemoveComponent();
		bool PassMediaCommandToShim(MediaCommands command, object data);
        void SignalTicketOfItemReset();
	}
}

using BelveVik;
using Xunit;

namespace PrineFen.Tests
{
	public class ProtocolTests
	{
		// A message written by Protocol reads back the same after the type, as the client and
		// the server read what the other writes.
		[Fact]
		public void JoinRoomRequestAndReplyReadBackAsWritten()
		{
			NetMessage request = Protocol.WriteJoinRoomRequest(7, 123456789012UL, "Ann", new NetMessage(3, 1));
			request.ResetPosition();
			Assert.Equal((int)MessageType.JoinRoomRequest, request.ReadInt32());
			int roomId;
			ulong playerId;
			string username;
			Protocol.ReadJoinRoomRequest(out roomId, out playerId, out username, request);
			Assert.Equal(7, roomId);
			Assert.Equal(123456789012UL, playerId);
			Assert.Equal("Ann", username);

			NetMessage reply = new NetMessage(3, 2, Protocol.WriteJoinRoomReply(7, playerId, true, new NetMessage(3, 2)).Bytes);
			Assert.Equal((int)MessageType.JoinRoomReply, reply.ReadInt32());
			bool accepted;
			Protocol.ReadJoinRoomReply(out accepted, reply);
			Assert.True(accepted);
		}
	}
}

/*
 * Sends Photon RPCs for billiards play through one PhotonView and keeps a short-lived log of the
 * calls aimed at the master client. Every typed CallRPC_ method packs its arguments into plain
 * values and goes through CallRpc. Master-client calls are recorded before sending,
 * RemoveOldBufferedMessages trims the log as time passes, and
 * ResendRecentBufferedRpcsToNewMasterClient replays what remains so a new master still receives
 * recent requests.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BilliardRpcs
{
		private PhotonView photonView;

		private double nextRemovalTime;
		private List<PendingRpc> recentMessagesSentToMasterClient = new List<PendingRpc>();

		/// <summary>
		/// Seconds, measured in PhotonNetwork.time, that a master-client RPC stays eligible for
		/// replay.
		/// </summary>
		private double EXPIRATION_TIMESPAN = 10;
		/// <summary>
		/// Minimum spacing in seconds between trims of the log; see RemoveOldBufferedMessages.
		/// </summary>
		private double CLEANUP_INTERVAL = 5.0;

		public class PendingRpc
		{
				public double submittedTime;
				public string rpcName;
				public object[] parameters;

				public PendingRpc(double submittedTime, string rpcName, object[] parameters)
				{
						this.submittedTime = submittedTime;
						this.rpcName = rpcName;
						this.parameters = parameters;
				}
		}

		public BilliardRpcs(PhotonView photonView)
		{
				this.photonView = photonView;
				this.recentMessagesSentToMasterClient = new List<PendingRpc>();
				this.nextRemovalTime = PhotonNetwork.time + CLEANUP_INTERVAL;
		}

		public void CallRpc(PhotonTargets targets, string rpcName, params object[] parameters)
		{
				bool shouldBufferRpcsToMaster = true;
				CallRpcAndMaybeBufferRpcsToMasterClient(targets, rpcName, parameters, shouldBufferRpcsToMaster);
		}

		/// <summary>
		/// When not connected it only logs, so nothing is recorded. The record is added before the
		/// send inside the try, so it stays in the log even if the send throws. Exceptions are
		/// logged and swallowed and never reach the caller.
		/// </summary>
		private void CallRpcAndMaybeBufferRpcsToMasterClient(PhotonTargets targets, string rpcName
																												 , object[] parameters
																												 , bool shouldBufferRpcsToMaster)
		{
				if (PhotonNetwork.connected)
				{
						try
						{
								if (targets == PhotonTargets.MasterClient && shouldBufferRpcsToMaster)
								{
										recentMessagesSentToMasterClient.Add(new PendingRpc(PhotonNetwork.time, rpcName, parameters));
								}

								L.i("Calling RPC at " + targets + " ('" + rpcName + "') masterClient=" + PhotonNetwork.masterClient.name);
								photonView.RPC(rpcName, targets, parameters);
						}
						catch (Exception e)
						{
								L.i("Could not send RPC('" + rpcName + "'):" + e.Message);
						}
				}
				else
				{
						L.i("Not connected to Photon: Could not send RPC('" + rpcName + "')");
				}
		}

		public void CallRPC_SendActorDestination(int tableId, BilliardGameState.Slot playerSlot, BilliardActorDestination actorDestination)
		{
				// Slot._1 maps to 1, and every other slot maps to 2.
				byte slot = playerSlot.Equals(BilliardGameState.Slot._1) ? (byte)1 : (byte)2;

				var playerAction = actorDestination.GetPlayerAction();
				string shotType;
				Vector3 direction;
				Vector2 hitpoint;
				int fromStep = actorDestination.fromStep;
				string gender;
				// With no player action the shot fields go out as nulls and zero vectors, so the
				// argument list keeps the same length and order.
				if (playerAction != null)
				{
						shotType = playerAction.shotType.ToString();
						direction = playerAction.direction;
						hitpoint = playerAction.hitpoint;
						gender = playerAction.gender.ToString();
				}
				else
				{
						shotType = null;
						direction = Vector3.zero;
						hitpoint = Vector2.zero;
						gender = null;
				}

				// This argument order must match the parameters of the receiving
				// OnRPC_SendActorDestination handler; enum values travel as strings via ToString.
				CallRpc(PhotonTargets.All, "OnRPC_SendActorDestination"
												, tableId
												, slot
												, actorDestination.GetTableLocalPosition()
												, actorDestination.forward

												, actorDestination.actorAnimation.Encode()
												, shotType
												, fromStep
												, direction
												, hitpoint
												, gender
						);
		}

		public void CallRPC_SendBilliardClientOp(int tableIndex, string nicknameOfSender, BilliardClientOperation operation)
		{
				CallRpc(PhotonTargets.MasterClient, "OnRPC_SendBilliardClientOp"
						, tableIndex
						, nicknameOfSender
						, operation.ToString()
				);
		}

		public void CallRPC_SendBilliardClientOpWithStringParam(int tableIndex, string nicknameOfSender, BilliardClientOperation operation, string stringParam)
		{
				CallRpc(PhotonTargets.MasterClient, "OnRPC_SendBilliardClientOpWithStringParam"
						, tableIndex
						, nicknameOfSender
						, operation.ToString()
						, stringParam
				);
		}

		public void CallRPC_CreateChallengeResponseGame(string nicknameOfSender, ThreeballChallenge challenge)
		{
				CallRpc(PhotonTargets.MasterClient, "OnRPC_CreateChallengeResponseGame"
						, nicknameOfSender
						, challenge.ToJson()
				);
		}

		public void CallRPC_StartSinglePlayerGame(int tableIndex, string nicknameOfSender, BilliardGameState.GameType gameType, ThreeballChallenge threeballChallenge)
		{
				string gameTypeString = gameType.ToString();
				string threeballChallengeJson = ThreeballChallenge.Encode(threeballChallenge);

				CallRpc(PhotonTargets.MasterClient, "OnRPC_StartSinglePlayerGame"
						, tableIndex
						, nicknameOfSender
						, gameTypeString
						, threeballChallengeJson
				);
		}

		/// <summary>
		/// Runs the trim at most once per CLEANUP_INTERVAL, however often it is called. Example: an
		/// RPC submitted at time 100 expires after 110 and is dropped by the first trim after that,
		/// so with frequent calls it can linger until about 115.
		/// </summary>
		public void RemoveOldBufferedMessages()
		{
				if (nextRemovalTime < PhotonNetwork.time)
				{
						recentMessagesSentToMasterClient.RemoveAll(rpc => IsAnOldMessage(rpc));
						nextRemovalTime = PhotonNetwork.time + CLEANUP_INTERVAL;
				}
		}

		public bool IsAnOldMessage(PendingRpc rpc)
		{
				return PhotonNetwork.time > rpc.submittedTime + EXPIRATION_TIMESPAN;
		}

		public void ResendRecentBufferedRpcsToNewMasterClient()
		{
				foreach (var rpc in recentMessagesSentToMasterClient)
				{
						L.i("ResendRecentBufferedRpcsToNewMasterClient");
						// Buffering is off here because re-adding to the list being enumerated
						// would make the foreach throw. Replayed entries keep their original
						// submit times, so they still expire on schedule.
						CallRpcAndMaybeBufferRpcsToMasterClient(PhotonTargets.MasterClient, rpc.rpcName, rpc.parameters, false);
				}
		}

}

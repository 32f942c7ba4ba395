/*
 * A shot's outcome for one step, with its ball data and turn events, stored and restored as JSON
 * through JsonFx's writer and reader.
 */
using UnityEngine;
using JsonFx.Json;

public class BilliardsShot
{
		public int fromStep;
		public RollingBall[] balls;
		public TurnEvents turnEvents;

		public BilliardsShot()
		{
		}

		public BilliardsShot(int fromStep, RollingBall[] balls, TurnEvents turnEvents)
		{
				this.fromStep = fromStep;
				this.balls = balls;
				this.turnEvents = turnEvents;
		}

		public string Encode()
		{
				return JsonWriter.Serialize(this);
		}

		public static BilliardsShot Decode(string encoded)
		{
				return JsonReader.Deserialize<BilliardsShot>(encoded);
		}
}

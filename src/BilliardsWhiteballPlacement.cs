/*
 * A white-ball placement for one step, serialized as JSON. Its position travels as text through
 * the position property instead of the ignored Vector3.
 */
using UnityEngine;
using JsonFx.Json;

public class BilliardsWhiteballPlacement
{
	public int fromStep;

	[JsonIgnore]
	public Vector3 localPosition;

	public BilliardsWhiteballPlacement()
	{
	}

	public BilliardsWhiteballPlacement(int fromStep, Vector3 localPosition)
	{
		this.fromStep = fromStep;
		this.localPosition = localPosition;
	}

	public string position
	{
		get
		{
			return string.Join("|", new string[]{
				RollingBall.EncodeFloat(localPosition.x)
				, RollingBall.EncodeFloat(localPosition.y)
				, RollingBall.EncodeFloat(localPosition.z)
			});
		}

		set
		{
			// Expects three '|'-separated tokens in x, y, z order, as the getter writes them.
			// Fewer tokens throw IndexOutOfRangeException, and extra tokens are ignored.
			string[] tokens = value.Split('|');
			localPosition.x = RollingBall.ParseFloat(tokens[0]);
			localPosition.y = RollingBall.ParseFloat(tokens[1]);
			localPosition.z = RollingBall.ParseFloat(tokens[2]);
		}
	}

	public string Encode()
	{
			return JsonWriter.Serialize(this);
	}

	public static BilliardsWhiteballPlacement Decode(string encoded)
	{
			return JsonReader.Deserialize<BilliardsWhiteballPlacement>(encoded);
	}
}

/*
 * Kinds of persisted data, with None first at 0.
 */
using UnityEngine;

public enum PersistedDataType
{
	None,
	PersistedData,
	UserTrackingData,
	SocialNetworkIdToGuidMap,
	DeviceIdToGuidMap,
	DeletedGuids,
	GuidResponse,
}

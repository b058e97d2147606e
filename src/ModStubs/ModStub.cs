/*
 * Declares an empty internal class in the ModStubs namespace, with no members.
 */
using UnityEngine;
using System.Xml.Serialization;
using TouchScript.Tags;

namespace ModStubs {
	class ModStub {
	}
}

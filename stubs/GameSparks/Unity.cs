// The GameSparks client SDK's Unity namespace, which the game names in using lines.
namespace GameSparks.Unity { }

/*
 * Enumerates fiber kinds with explicit codes and ten scratch sensitivity profiles.
 */
namespace JalneTra
{
   public enum FiberKindType
   {
      FK_Simplex = 0,
      FK_Ribbon = 1,
      FK_Jewel = 2,
      FK_BallLens = 3,
      FK_Custom = 4,

      FK_E2000 = 5,
      FK_FlatLens = 6,
      FK_SFP = 7,

      /// <summary>
      /// Equals the count of kinds above, 0 through 7.
      /// </summary>
      FK_Count = 8
   }

   public enum ScratchSensitivityType
   {
      /// <summary>
      /// Implicit values run 0 to 9.
      /// </summary>
      ST_Profile1,
      ST_Profile2,
      ST_Profile3,
      ST_Profile4,
      ST_Profile5,
      ST_Profile6,
      ST_Profile7,
      ST_Profile8,
      ST_Profile9,
      ST_Profile10
   }
}

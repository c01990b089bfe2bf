/*
 * Bit flags for why an inspection zone failed. Each single flag has its own bit, so several can be
 * set in one result and tested with a bitwise AND.
 */
namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    public class ZoneResultInfo
    {
         public const int ZONE_FAIL_MAX_DIRT_DIAM = 0x00000001;
         public const int ZONE_FAIL_MAX_DIRT_AREA = 0x00000002;
         public const int ZONE_FAIL_SUM_DIRT_DIAM = 0x00000004;
         public const int ZONE_FAIL_SUM_DIRT_AREA = 0x00000008;
         public const int ZONE_FAIL_NUM_DIRT =      0x00000010; 
         public const int ZONE_FAIL_MAX_CHIP_EXTENT=0x00000020;
         public const int ZONE_FAIL_MAX_CHIP_DIAM =  0x00000040;
         public const int ZONE_FAIL_MAX_CHIP_AREA =  0x00000080;
         public const int ZONE_FAIL_SUM_CHIP_EXTENT= 0x00000100;
         public const int ZONE_FAIL_SUM_CHIP_DIAM =  0x00000200;
         public const int ZONE_FAIL_SUM_CHIP_AREA =  0x00000400;
         public const int ZONE_FAIL_NUM_CHIP =       0x00000800;
         public const int ZONE_FAIL_MAX_DEFECT_DIAM=0x00001000; 
         public const int ZONE_FAIL_SUM_DEFECT_AREA=0x00002000; 
         public const int ZONE_FAIL_NUM_DEFECT =    0x00004000; 
	     public const int ZONE_FAIL_NUM_SCRATCH =   0x00008000;
	     public const int ZONE_FAIL_MAX_SCRATCH_WIDTH=0x00010000;

          /// <summary>
          /// The group values OR single flags together. For example, the dirt sum group is
          /// 0x4|0x8|0x10 = 0x1C, so code &amp; ZONE_FAIL_DIRT_SUM is nonzero when a summed or
          /// count limit for dirt failed.
          /// </summary>
          public const int ZONE_FAIL_DIRT_SUM =  ( ZONE_FAIL_SUM_DIRT_DIAM |ZONE_FAIL_SUM_DIRT_AREA | ZONE_FAIL_NUM_DIRT  );
         public const int ZONE_FAIL_CHIP_SUM =   (ZONE_FAIL_SUM_CHIP_DIAM|ZONE_FAIL_SUM_CHIP_AREA|ZONE_FAIL_NUM_CHIP );
         public const int ZONE_FAIL_DEFECT_SUM = (ZONE_FAIL_SUM_DEFECT_AREA|ZONE_FAIL_NUM_DEFECT);
         public const int ZONE_FAIL_SCRATCH_SUM =(ZONE_FAIL_NUM_SCRATCH);
         /// <summary>
         /// The masks add the per-particle maximum flags to the sums. The dirt mask is 0x1F, so a
         /// code of 0x1 matches the mask but not the dirt sum group.
         /// </summary>
         public const int ZONE_FAIL_DIRT_MASK =  (ZONE_FAIL_MAX_DIRT_DIAM|ZONE_FAIL_MAX_DIRT_AREA|ZONE_FAIL_SUM_DIRT_DIAM|ZONE_FAIL_SUM_DIRT_AREA|ZONE_FAIL_NUM_DIRT);
         public const int ZONE_FAIL_CHIP_MASK =  (ZONE_FAIL_MAX_CHIP_DIAM|ZONE_FAIL_MAX_CHIP_AREA|ZONE_FAIL_SUM_CHIP_DIAM|ZONE_FAIL_SUM_CHIP_AREA|ZONE_FAIL_NUM_CHIP);
         public const int ZONE_FAIL_DEFECT_MASK= (ZONE_FAIL_MAX_DEFECT_DIAM|ZONE_FAIL_SUM_DEFECT_AREA|ZONE_FAIL_NUM_DEFECT);
         public const int ZONE_FAIL_SCRATCH_MASK= (ZONE_FAIL_NUM_SCRATCH|ZONE_FAIL_MAX_SCRATCH_WIDTH);

    }
}

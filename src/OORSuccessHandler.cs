using System.Collections.Generic;

/// <summary>
/// Called when missing resources were bought with hard currency: how much was spent and which
/// items were bought.
/// </summary>
public delegate void OORSuccessHandler(int hcSpent, List<ProtoItemAmount> missingItems);

/*
 * Graph customizations per parameter, plus an integer tick mark count per parameter that can be
 * set and read.
 */
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Controls.Chart;

public interface IGraphService : IPritatiaProperties<GraphProperties>
{
  void SetTickMarks(Parameters paramId, int tickmarks);

  int GetTickMarks(Parameters paramId);
}

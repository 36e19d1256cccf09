/* Stand-in for AutoCAD's native accore.dll / acdb24.dll, which can't be had here. The ads name
   carries the object id's own value, and acdbEntGet hands that value back, so the AutoCAD API
   stand-in's ResultBuffer.Create(IntPtr, bool) can return that entity's DXF data. */
#include <stdint.h>

typedef struct { intptr_t id[2]; } ads_name;

int acdbGetAdsName(ads_name *name, intptr_t objectId)
{
    name->id[0] = objectId;
    name->id[1] = 0;
    return 0;
}

intptr_t acdbEntGet(ads_name name)
{
    return name.id[0];
}

intptr_t acdbEntGetX(ads_name name, intptr_t app)
{
    return name.id[0];
}

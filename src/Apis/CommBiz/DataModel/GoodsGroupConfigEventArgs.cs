/*
 * Event data carrying one GoodsGroupConfig in a public field set by the constructor.
 */
using System;
using Zalrilia.Apis.Data;

namespace Zalrilia.Apis.CommBiz.DataModel
{
    public class GoodsGroupConfigEventArgs : EventArgs
    {
        public GoodsGroupConfig Config;
        public GoodsGroupConfigEventArgs(GoodsGroupConfig config)
        {
            Config = config;
        }
    }
}

using Microsoft.AspNetCore.Components;
using BrinoRex.DeployCenter.Admin.Services;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// 发布中心渠道测试结果。
/// </summary>
public sealed record DeployCenterChannelTestOutcome(
    Guid ChannelId,
    string ChannelName,
    bool Success,
    string Message,
    DeployCenterDeliveryReceipt? Receipt = null);

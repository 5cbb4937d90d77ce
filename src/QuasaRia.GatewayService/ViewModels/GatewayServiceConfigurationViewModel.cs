/*
 * Editable form model for the gateway's name and server address, filled by AutoMapper from
 * GatewayServiceConfigurationModel; Display attributes set the field labels.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.GatewayService.ViewModels;

public class GatewayServiceConfigurationViewModel
{
    public Guid Id { get; set; }

    [Display(Name = "QuasaRia Gateway Name")]
    public string Name { get; set; }

    [Display(Name = "QuasaRia Server Address")]
    public string ServerAddress { get; set; }
}

// The app's own Configs and HttpHelper (relative api_*.php addresses) win over Valsaria's where a file imports both.
global using Configs = Prometheus.Core.Configs;
global using HttpHelper = Prometheus.Core.Utils.HttpHelper;

<?php // The stand-in install folder's plainest working form of phpMyAdmin's config.inc.php.
$cfg['blowfish_secret'] = 'stand-in-install-folder-secret-32chars';
$i = 0;
$i++;
$cfg['Servers'][$i]['auth_type'] = 'config';
$cfg['Servers'][$i]['host'] = '127.0.0.1';
$cfg['Servers'][$i]['port'] = '8889'; // MySQL port
$cfg['Servers'][$i]['user'] = 'root';
$cfg['Servers'][$i]['password'] = 'root';

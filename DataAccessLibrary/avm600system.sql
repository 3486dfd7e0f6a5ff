-- Schema of the avm600system database: every table and column that the parts' SQL reads or
-- writes. Loaded by setup.sh; it can be loaded again (tables are only created when missing,
-- seed rows only added when missing).
-- Flags, ports, counts are INT (read back as "0"/"1"), ids, names and comma lists VARCHAR.

CREATE TABLE IF NOT EXISTS privilege_device (
    device_id VARCHAR(64) NOT NULL,
    device_name VARCHAR(255) NOT NULL DEFAULT '',
    device_args VARCHAR(255) NULL,
    device_group_id VARCHAR(64) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS privilege_device_additional (
    device_id VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS privilege_device_group (
    device_group_id VARCHAR(64) NOT NULL,
    device_group_name VARCHAR(255) NOT NULL DEFAULT '',
    is_NVR INT NOT NULL DEFAULT 0,
    is_DVR INT NOT NULL DEFAULT 0,
    is_PTZ INT NOT NULL DEFAULT 0,
    is_faraday INT NOT NULL DEFAULT 0,
    is_CameraStorage INT NOT NULL DEFAULT 0,
    device_channels INT NOT NULL DEFAULT 1,
    best_quality VARCHAR(64) NOT NULL DEFAULT '',
    high_quality VARCHAR(64) NOT NULL DEFAULT '',
    middle_quality VARCHAR(64) NOT NULL DEFAULT '',
    remote_quality VARCHAR(64) NOT NULL DEFAULT '',
    ocx_format VARCHAR(64) NOT NULL DEFAULT '',
    device_info VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS avmediaserver (
    DeviceId VARCHAR(64) NOT NULL PRIMARY KEY,
    SourceIp VARCHAR(64) NOT NULL DEFAULT '',
    SourcePort INT NOT NULL DEFAULT 80,
    SourceUserId VARCHAR(64) NOT NULL DEFAULT '',
    SourceUserPw VARCHAR(64) NOT NULL DEFAULT '',
    SourceCh VARCHAR(32) NOT NULL DEFAULT '/ch1',
    ScaledSourceCh VARCHAR(32) NOT NULL DEFAULT '',
    mapping_ch_id INT NOT NULL DEFAULT -1,
    back_id VARCHAR(64) NOT NULL DEFAULT '0',
    StreamingState VARCHAR(64) NOT NULL DEFAULT '0',
    ScaledStreamingState VARCHAR(64) NOT NULL DEFAULT '0',
    is_multicast INT NOT NULL DEFAULT 0,
    multicastIp_pc VARCHAR(64) NOT NULL DEFAULT '0',
    multicastPort_pc INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS privilege_device_area_mapping (
    area_id VARCHAR(64) NOT NULL,
    device_id VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS privilege_device_camera_direct (
    rowid INT NOT NULL AUTO_INCREMENT UNIQUE,
    DeviceId VARCHAR(64) NOT NULL PRIMARY KEY,
    device_group_id VARCHAR(64) NOT NULL DEFAULT '',
    device_name VARCHAR(255) NOT NULL DEFAULT '',
    live_format VARCHAR(64) NOT NULL DEFAULT '',
    SourceIp VARCHAR(64) NOT NULL DEFAULT '',
    SourcePort INT NOT NULL DEFAULT 80,
    SourceUserId VARCHAR(64) NOT NULL DEFAULT '',
    SourceUserPw VARCHAR(64) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS nvr_setting (
    nvr_id VARCHAR(64) NOT NULL,
    play_path VARCHAR(1024) NOT NULL DEFAULT '',
    block_name VARCHAR(1024) NOT NULL DEFAULT '',
    block_duration VARCHAR(1024) NOT NULL DEFAULT '',
    play_args VARCHAR(1024) NOT NULL DEFAULT '',
    live_type VARCHAR(1024) NOT NULL DEFAULT '',
    flag_enabled INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS nvr_camera_mapping (
    rowid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    nvr_id VARCHAR(64) NOT NULL,
    device_id VARCHAR(64) NOT NULL DEFAULT '0',
    durations VARCHAR(1024) NOT NULL DEFAULT '',
    menber_id VARCHAR(1024) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS selections (
    areaid VARCHAR(64) NOT NULL DEFAULT '0',
    deviceid VARCHAR(64) NOT NULL DEFAULT '0',
    eventid VARCHAR(64) NOT NULL DEFAULT '0',
    mousehover VARCHAR(64) NOT NULL DEFAULT '0',
    ptz VARCHAR(64) NOT NULL DEFAULT '0',
    presetid VARCHAR(64) NOT NULL DEFAULT '0'
);
INSERT INTO selections (areaid) SELECT '0' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM selections);

CREATE TABLE IF NOT EXISTS av_status_log (
    rowid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    device_id VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS privilege_controller_user (
    user_controller_id VARCHAR(64) NOT NULL,
    emap_pos VARCHAR(64) NOT NULL DEFAULT '',
    sequence_pos VARCHAR(64) NOT NULL DEFAULT '',
    layout_pos VARCHAR(64) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS display_config (
    user_id VARCHAR(64) NOT NULL,
    osd_colors VARCHAR(255) NOT NULL DEFAULT '',
    osd_info VARCHAR(255) NOT NULL DEFAULT '',
    ptz_osd_colors VARCHAR(255) NOT NULL DEFAULT '',
    ptz_osd_info VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS remote_setting (
    snap_path VARCHAR(1024) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS system_config (
    max_multipalyback_count INT DEFAULT 4
);
INSERT INTO system_config (max_multipalyback_count) SELECT 4 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM system_config);

CREATE TABLE IF NOT EXISTS record_remote (
    ip VARCHAR(64) NOT NULL DEFAULT '',
    port INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS privilege_user_device_permission (
    userId VARCHAR(64) NOT NULL,
    deviceId VARCHAR(64) NOT NULL,
    playback INT NOT NULL DEFAULT 0,
    backup INT NOT NULL DEFAULT 0
);
